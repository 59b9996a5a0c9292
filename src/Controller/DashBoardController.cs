/*
 * Drives the dashboard. Every 0.2 s a coroutine reads the car's speed, rounds it and writes the
 * speed text, while a per-frame update turns the speed and RPM needles. The car comes from a scene
 * search in Init or from the ReadyToStart event data, and both updates do nothing while it is
 * missing.
 */
using System.Collections;
using Ixdelin.Base;
using Ixdelin.Event;
using Ixdelin.Manager.Controller;
using Ixdelin.Tasks;
using Ixdelin.Times;
using HotFix_Project.Util;
using UnityEngine;

namespace HotFix_Project.Controller
{
    public class DashBoardController
    {
        private Transform _speedChild;

        //为了更流畅，速度值计算时不用小数
        private int _speedNum;
        private Transform _rpmChild;
        private RCC_CarControllerV3 carControllerV3;
        private const string UpdateSpeedCoro = "UpdateSpeedCoro";

        public void Init()
        {
            _speedChild = DashBoardBridge.speed.GetChild(0);
            _rpmChild = DashBoardBridge.rpm.GetChild(0);
            EventManager.RegisterEventListener("ReadyToStart", OnReady);
            EventManager.RegisterEventListener("BackToPreviousScene", OnBack);
            Singleton<TaskManager>.Instance.AddTask(UpdateSpeedText(), UpdateSpeedCoro, false, true);
            Singleton<TimeManager>.Instance.onUpdate += Update;

            if (carControllerV3 == null)
            {
                // An existing reference is kept; otherwise the first RCC_CarControllerV3 in the
                // scene is used, and ReadyToStart may replace it later.
                carControllerV3 = GameObject.FindObjectOfType<RCC_CarControllerV3>();
            }
        }

        /// <summary>
        /// Stops both the per-frame and the coroutine updates. The event listeners stay until
        /// OnDestroy, which stops the updates too.
        /// </summary>
        private void OnBack(EventData obj)
        {
            if (Singleton<TimeManager>.Instance != null)
            {
                Singleton<TimeManager>.Instance.onUpdate -= Update;
            }

            Singleton<TaskManager>.Instance.RemoveTask(UpdateSpeedCoro);
        }

        private void OnReady(EventData obj)
        {
            carControllerV3 = (RCC_CarControllerV3)obj.data;
            Logs.Log("ready");
        }

        private void Update(float f)
        {
            if (carControllerV3)
            {
                // The needle turns -1.1° on z per unit of rounded speed, so 100 gives -110°;
                // because it reads _speedNum, it moves in steps every 0.2 s.
                _speedChild.localEulerAngles = Vector3.back * (_speedNum * 1.1f);
                int rpmInt = Mathf.FloorToInt(carControllerV3.EngineRpm);
                // RPM is floored and turned at 8° per 250 rpm: 3000 rpm gives 3000 / 250 × 8 =
                // 96°, applied as -96° on z.
                _rpmChild.localEulerAngles = Vector3.back * ((rpmInt / 250f) * 8);
            }
        }

        //设置仪表数据
        private IEnumerator UpdateSpeedText() //迭代器：为了降低update对cpu的消耗
        {
            WaitForSeconds delay = new WaitForSeconds(0.2f);
            while (true)
            {
                if (carControllerV3)
                {
                    _speedNum = Mathf.RoundToInt(carControllerV3.speed);
                    DashBoardBridge.SetSpeedText(_speedNum.ToString());
                }

                yield return delay;
            }
        }

        public void OnDestroy()
        {
            EventManager.RemoveEventListener("ReadyToStart", OnReady);
            EventManager.RemoveEventListener("BackToPreviousScene", OnBack);
            // OnBack ignores its argument, so null is enough to stop both updates.
            OnBack(null);
        }
    }
}
