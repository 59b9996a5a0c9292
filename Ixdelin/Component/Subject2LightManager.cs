/*
 * Tracks which turn signal is on and since when. Each "ChangeLightStatus" event either clears the
 * state (Null) or records the light. The timer restarts only when the light differs from the one
 * stored before. LightTime is then computed on each read from Time.time.
 */
using Ixdelin.Base;
using Ixdelin.Controller;
using Ixdelin.Event;
using UnityEngine;

namespace Ixdelin.Component
{
    /// <summary>
    /// 科目二转向灯状态，来自车辆的 "ChangeLightStatus" 事件（data 为 LightData）。
    /// 创建时即开始监听，所以要在开灯之前先取一次 Instance。
    /// </summary>
    public class Subject2LightManager : Singleton<Subject2LightManager>
    {
        private float lightStartTime;

        public bool IsLighting { get; private set; }

        public CarTurnLight Light { get; private set; }

        /// <summary>
        /// 当前转向灯已开启的秒数，未开灯时为 0
        /// </summary>
        public float LightTime
        {
            get { return IsLighting ? Time.time - lightStartTime : 0; }
        }

        public Subject2LightManager()
        {
            EventManager.RegisterEventListener("ChangeLightStatus", OnLightChange);
        }

        private void OnLightChange(EventData data)
        {
            // The cast throws if data or its payload is not LightData.
            CarTurnLight light = ((LightData)data.data).light;
            if (light == CarTurnLight.Null)
            {
                IsLighting = false;
                Light = CarTurnLight.Null;
                return;
            }
            // Repeating the same light keeps the old start time. For example, Left at 10 s and
            // Left again at 12 s gives LightTime 5 at 15 s. Going Left to Right, or Left to Null
            // to Left, restarts the timer.
            if (light != Light)
            {
                lightStartTime = Time.time;
            }
            IsLighting = true;
            Light = light;
        }
    }
}
