/*
 * Moves a marker object taken from the car controller to one of six named offsets and tracks
 * whether it is showing. The marker arrives with the ReadyToStart payload, so Move and
 * SetSignActive only work after that event. Close copes with a missing marker.
 */
using System.Collections;
using System.Collections.Generic;
using Ixdelin.Base;
using Ixdelin.Event;
using UnityEngine;
using EventManager = Ixdelin.Event.EventManager;

namespace HotFix_Project.Subject2.Game.Controller
{
    public class SignController : HotFix_Project.Base.Singleton<SignController>
    {
        private GameObject _sign;
        private Dictionary<string, Vector3> _positions;
        private bool _isHighLighting;
        private bool _highLight;

        public bool IsHighLighting
        {
            get => _isHighLighting;
        }
        
        public void Init()
        {
            instance = this;
            // These offsets are relative to the marker's parent, and Move accepts only these six
            // names.
            _positions = new Dictionary<string, Vector3>
            {
                {"LeftFront", new Vector3(-0.79f, 0.062f,2f)},
                {"MiddlePoint", new Vector3(-0.1f, 0.103f,2f)},
                {"RightMiddlePoint", new Vector3(-0.167f, 0.207f,1.357f)},
                {"RightPoint", new Vector3(0.62f, 0.084f,2f)},
                {"LeftOutPoint", new Vector3(-0.811f,0.188f,0.821f)},
                {"SteerPoint", new Vector3(-0.386f, 0.257f, 1.011f)}
            };
            EventManager.RegisterEventListener("ReadyToStart",OnReady);
        }

        private void OnReady(EventData obj)
        {
            var carControllerV3 = (RCC_CarControllerV3) obj.data;
            _sign = carControllerV3.sign;
        }
        
        public void Move(string pos)
        {
            // Unknown names return before anything changes, leaving the marker where it was.
            if (!_positions.ContainsKey(pos)) return;
            _sign.SetActive(true);
            _sign.transform.localPosition = _positions[pos];
            _isHighLighting = true;
        }

        public void SetSignActive(bool active)
        {
            // Changes visibility only. IsHighLighting stays as Move or Close left it.
            _sign.SetActive(active);
        }

        public void Close()
        {
            if (_sign)
                _sign.SetActive(false);
            _isHighLighting = false;
        }

        IEnumerator HighLightObj(GameObject obj)
        {
            // The speed is read once, so changing highLightSpeed later does not affect a running
            // blink. The loop ends when Close clears the flag, and the marker is left hidden.
            var delay = new WaitForSeconds(ExamBase.Instance.highLightSpeed);
            while (_isHighLighting)
            {
                yield return delay;
                _highLight = !_highLight;
                obj.SetActive(_highLight);
            }
            _highLight = false;
            obj.SetActive(_highLight);
        }

        public void OnDestroy()
        {
            EventManager.RemoveEventListener("ReadyToStart",OnReady);
        }
    }
}
