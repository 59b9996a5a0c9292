/*
 * Payload for the exam result dialog: header texts, score, content lines, times, an optional
 * texture, and the ExitEvent and ResetEvnt callbacks, any of which may be null.
 */
using System;
using UnityEngine;

namespace Ixdelin.Event
{
    /// <summary>
    /// 考试结束弹框数据(ExamMessageBox)。
    /// </summary>
    public class ExamMessageEventData : EventData
    {
        public string head;

        public string title;

        public int score;

        public string[] content;

        public string time;

        public string currentTime;

        public Texture2D texture;

        public bool isPass;

        public Action ExitEvent;

        public Action ResetEvnt;
    }
}
