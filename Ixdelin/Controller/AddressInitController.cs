// 加载界面：保存进度条的值和面板是否显示。
using Ixdelin.Base;
using UnityEngine;

namespace Ixdelin.Controller
{
    /// <summary>
    /// Holds loading-screen state as plain values for other code to read.
    /// </summary>
    public class AddressInitController : Singleton<AddressInitController>
    {
        /// <summary>
        /// 进度条的值（0..1）。
        /// </summary>
        public float SliderValue { get; private set; }

        /// <summary>
        /// 加载面板是否显示；进入场景时显示。
        /// </summary>
        public bool PanelActive { get; private set; } = true;

        /// <summary>
        /// Stored as given without clamping, so callers must keep it in range.
        /// </summary>
        public void SetSliderValue(float value)
        {
            SliderValue = value;
        }

        /// <summary>
        /// Only records the flag and logs it; this method itself toggles no object.
        /// </summary>
        public void SetPanelActive(bool active)
        {
            PanelActive = active;
            Debug.Log(active ? "加载面板打开" : "加载面板关闭");
        }
    }
}
