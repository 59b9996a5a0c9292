/*
 * Runs a recorded replay. When "OnInitFinish" fires, it finds the scene's car controller, puts it
 * in neutral and announces "ReadyToStart" with it. One second later it loads
 * ReplayStore.ReplayContent into the PlaybackManager and signals that playback is on. BackMenu
 * leaves for MainMenu and clears the replay flag.
 */
using Ixdelin.Entity;
using System;
using Ixdelin.Event;
using UnityEngine;
using UnityEngine.SceneManagement;
using Ixdelin.Playback;
using Ixdelin.Tasks;
using Ixdelin.Base;

namespace HotFix_Project.Controller
{
    public class ReplayController
    {
        public RCC_CarControllerV3 carControllerV3;
        void Init()
        {
            EventManager.RegisterEventListener("OnInitFinish", IsReady);
        }
        private void IsReady(EventData data)
        {
            carControllerV3 = UnityEngine.Object.FindObjectOfType<RCC_CarControllerV3>();
            carControllerV3.autoGear = CurrentGears.N;
            EventManager.FireEvent("ReadyToStart", new EventData { data = carControllerV3 });
            // ReplayInit is queued on the shared TaskManager and runs one second after this call,
            // not inside it.
            Singleton<TaskManager>.Instance.WaitTimeTodo(1f, ReplayInit);
        }
        private void ReplayInit()
        {
            PlaybackManager.instance.DeserializeObjectJson(ReplayStore.ReplayContent);
            EventManager.FireEvent("PlayBackVideoState", new EventData { data = true });
        }
        public void BackMenu()
        {
            SceneManager.LoadScene("MainMenu");
            ReplayStore.IsReplay = false;
        }
        private void OnDestroy()
        {
            EventManager.RemoveEventListener("OnInitFinish", IsReady);
        }
    }
}
