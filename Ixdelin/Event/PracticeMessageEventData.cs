/*
 * Payload for the practice end dialog: texts, result lines, pass flag, and the ExitEvent and
 * ResetEvnt callbacks.
 */
using System;

namespace Ixdelin.Event
{
    /// <summary>
    /// 练习结束弹框数据(PracticeEndMessageBox)。
    /// </summary>
    public class PracticeMessageEventData : EventData
    {
        public string head;

        public string title;

        public string time;

        public string[] strs;

        public bool isPass;

        public Action ExitEvent;

        public Action ResetEvnt;
    }
}
