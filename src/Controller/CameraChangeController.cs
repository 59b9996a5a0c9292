/*
 * Switches the scene between two cameras on each ChangeCamera event. Init registers the listeners
 * and starts in first-person mode. ReadyToStart must arrive before the first switch, because only
 * OnReady looks up the two camera transforms that OnChangeCamera toggles.
 */
using HotFix_Project.Base;
using HotFix_Project.Subject2.Game.Controller;
using HotFix_Project.Util;
using Ixdelin.Controller;
using Ixdelin.Entity;
using Ixdelin.Event;
using UnityEngine;

namespace HotFix_Project.Controller
{
    public class CameraChangeController
    {
        private ECameraType _cameraType;
        private Transform fpsCamera;
        private Transform tpsCamera;

        private void Init()
        {
            EventManager.RegisterEventListener("ChangeCamera", OnChangeCamera);
            EventManager.RegisterEventListener("ReadyToStart", OnReady);
            _cameraType = ECameraType.Fps;
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns inactive objects, so the third-person camera
        /// is found even while it is hidden; throws when no object has a TPSCameraController.
        /// </summary>
        private GameObject FindTpsCamera()
        {
            GameObject[] array = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
            foreach (GameObject go in array)
            {
                if (go.GetComponent<TPSCameraController>())
                {
                    return go;
                }
            }

            throw new System.Exception("未知的TPSCamera");
        }

        private void OnReady(EventData obj)
        {
            fpsCamera = Object.FindObjectOfType<RCC_Camera>().transform;
            tpsCamera = FindTpsCamera().transform;
        }

        private void OnChangeCamera(EventData obj)
        {
            // The mode is flipped first and then applied, so the first event after Init moves to
            // third-person.
            if (_cameraType == ECameraType.Fps)
            {
                _cameraType = ECameraType.Tps;
            }
            else
            {
                _cameraType = ECameraType.Fps;
            }

            Logs.Log(_cameraType);
            switch (_cameraType)
            {
                case ECameraType.Fps:
                    fpsCamera.gameObject.SetActive(true);
                    // Subject3Menu has an extra camera on Subject3Controller that follows the
                    // first-person state.
                    if (GlobalStore.SceneName.Equals("Subject3Menu"))
                    {
                        Subject3Controller.instance.rccCamera.gameObject.SetActive(true);
                    }
                    tpsCamera.gameObject.SetActive(false);
                    break;
                case ECameraType.Tps:
                    fpsCamera.gameObject.SetActive(false);
                    if (GlobalStore.SceneName.Equals("Subject3Menu"))
                    {
                        Subject3Controller.instance.rccCamera.gameObject.SetActive(false);
                    }
                    tpsCamera.gameObject.SetActive(true);
                    // Entering third-person also closes signs; switching back to first-person does
                    // not reopen them.
                    Singleton<SignController>.Instance.Close();
                    break;
                default:
                    Logs.LogError("未定义的cameraType " + _cameraType);
                    break;
            }
        }

        private void OnDestroy()
        {
            EventManager.RemoveEventListener("ChangeCamera", OnChangeCamera);
            EventManager.RemoveEventListener("ReadyToStart", OnReady);
        }
    }
}
