/*
 * Keeps a single hint line, the first child of the transform HintLineBridge supplies, and a
 * highlight flag driven by the HighLightHintLine event. The line starts hidden. A true payload
 * only sets the flag, and callers show the line through SetLineActive. A false payload clears the
 * flag and hides the line.
 */
using Ixdelin.Bridge;
using Ixdelin.Event;
using HotFix_Project.Base;
using UnityEngine;

namespace HotFix_Project.Subject2.Game.Controller
{
    public class HintLineController : Singleton<HintLineController>
    {
        private GameObject _line;
        private bool _isHighLighting;
        public bool IsHighLighting => _isHighLighting;

        private void Init()
        {
            instance = this;
            // Init must run before OnHighLight or SetLineActive, because both use _line and it is
            // assigned only here.
            _line = GetTransform().GetChild(0).gameObject;
            _line.SetActive(false);
            _isHighLighting = false;
            EventManager.RegisterEventListener("HighLightHintLine", OnHighLight);
        }

        private Transform GetTransform()
        {
            return HintLineBridge.GetTransform();
        }

        public void SetLineActive(bool active) => _line.SetActive(active);

        private void OnHighLight(EventData obj)
        {
            bool highLight = (bool)obj.data;
            if (highLight)
            {
                _isHighLighting = true;
            }
            else
            {
                _isHighLighting = false;
                _line.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            EventManager.RemoveEventListener("HighLightHintLine", OnHighLight);
        }
    }
}
