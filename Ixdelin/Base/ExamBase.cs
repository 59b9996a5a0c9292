/*
 * Holds the current subject-two car and forwards point deductions as events. The car is only known
 * after the "ReadyToStart" event delivers its controller. ReduceScore turns one deduction into two
 * named events.
 */
using Ixdelin.Event;
using UnityEngine;

namespace Ixdelin.Base
{
    /// <summary>
    /// 科目二考试公共数据：当前车辆（由 "ReadyToStart" 事件给出）、高亮闪烁间隔，以及扣分入口。
    /// 创建时即开始监听 "ReadyToStart"，所以要在车辆就绪之前先取一次 Instance。
    /// </summary>
    public class ExamBase : Singleton<ExamBase>
    {
        /// <summary>
        /// Null until "ReadyToStart" has fired.
        /// </summary>
        public Transform car;
        public RCC_CarControllerV3 carControllerV3;
        /// <summary>
        /// 高亮闪烁间隔（秒）
        /// </summary>
        public float highLightSpeed = 0.5f;

        public ExamBase()
        {
            EventManager.RegisterEventListener("ReadyToStart", OnReady);
        }

        private void OnReady(EventData data)
        {
            // The cast throws if the event carries no RCC_CarControllerV3. car is taken from that
            // same controller, so both fields always point at one vehicle.
            carControllerV3 = (RCC_CarControllerV3)data.data;
            car = carControllerV3.transform;
        }

        /// <summary>
        /// 扣分：先发提示文字 "ShowMessage"，再发扣分 "ReduceScore"（ScoreManager 处理）。
        /// </summary>
        public void ReduceScore(string text, int points)
        {
            Debug.Log("扣分：" + text);
            EventManager.FireEvent("ShowMessage", new EventData { data = text });
            EventManager.FireEvent("ReduceScore", new EventData { data = points });
        }
    }
}
