// 弹窗提示：显示 "ShowMessage"、"MoadlMessage" 事件带来的文字，同一条文字在清空历史前只显示一次。
using System.Collections.Generic;
using Ixdelin.Event;
using UnityEngine;

namespace Ixdelin.Component
{
    public class ModalMessageController
    {
        /// <summary>
        /// The instance is built when the type is first used, and only then are both listeners
        /// registered, so messages fired earlier are never recorded.
        /// </summary>
        public static ModalMessageController Instance { get; } = new ModalMessageController();

        private readonly List<string> _msgHistory = new List<string>();

        /// <summary>
        /// 已显示过的提示文字。
        /// </summary>
        public IReadOnlyList<string> MsgHistory => _msgHistory;

        private ModalMessageController()
        {
            EventManager.RegisterEventListener("ShowMessage", OnMessage);
            EventManager.RegisterEventListener("MoadlMessage", OnMessage);
        }

        private void OnMessage(EventData data)
        {
            // An event with no data, or with null data, is ignored and not added to the history.
            if (data?.data == null)
            {
                return;
            }

            string msg = data.data.ToString();
            // Duplicates are found by exact text with a linear search. For example, the same
            // deduction text fired twice is logged once until ClearMsgHistory runs.
            if (_msgHistory.Contains(msg))
            {
                return;
            }

            _msgHistory.Add(msg);
            Debug.Log("提示：" + msg);
        }

        /// <summary>
        /// After clearing, texts that were already shown can be recorded and logged again.
        /// </summary>
        public void ClearMsgHistory()
        {
            _msgHistory.Clear();
        }
    }
}
