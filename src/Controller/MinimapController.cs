/*
 * When OnReplayReady fires, prepares the scene for replay and sets up the minimap calculator from
 * tagged scene objects. Init must be given the MinimapUVCal before that event.
 */
using Ixdelin.Event;
using Ixdelin.ExamManager;
using Ixdelin.UI;
using UnityEngine;

namespace HotFix_Project.Controller
{
    public class MinimapController
    {
        private MinimapUVCal UVCal;
        
        public void Init(MinimapUVCal uvCal)
        {
            UVCal = uvCal;

            EventManager.RegisterEventListener("OnReplayReady", OnFinish);
        }

        private void OnFinish(EventData obj)
        {
            GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("HideOnTeach");
            foreach (var hiddenObject in gameObjects)
            {
                Object.Destroy(hiddenObject);
            }
            
            GameObject go = GameObject.FindGameObjectWithTag("Player");
            // AddressableInitController reads this value when it builds its load queue.
            Playback_Settings.Instance.subjectName = "subject3";
            // Objects tagged Player, ZeroPoint and RelativePoint must exist; if one is missing,
            // FindGameObjectWithTag returns null and the .transform access throws.
            UVCal.car = go.transform;
            UVCal.zeroPoint = GameObject.FindGameObjectWithTag("ZeroPoint").transform;
            UVCal.relativePoint = GameObject.FindGameObjectWithTag("RelativePoint").transform;
            // Only the one named exam room gets a 90° left rotation.
            UVCal.rotate = Subject3Store.ExamRoom == "临沂长城一号线" ? Rotate.left90 : Rotate.none;
            UVCal.Init();
        }

        private void OnDestroy()
        {
            EventManager.RemoveEventListener("OnReplayReady", OnFinish);
        }
    }
}
