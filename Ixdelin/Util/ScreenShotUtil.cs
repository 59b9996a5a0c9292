/*
 * Runs the delayed callback as an unnamed TaskManager task, so it can't be cancelled by name, and
 * an exception in the callback is logged by the task.
 */
using System;
using System.Collections;
using Ixdelin.Base;
using Ixdelin.Tasks;
using UnityEngine;

namespace Ixdelin.Util
{
    /// <summary>
    /// 截取摄像机画面: delay 秒后把截图交给回调(没有渲染, 截图是一张空白贴图)。
    /// </summary>
    public class ScreenShotUtil : Singleton<ScreenShotUtil>
    {
        private const int Height = 720;

        public void GetShot(Camera camera, Action<Texture2D> callback, float delay = 0f)
        {
            Singleton<TaskManager>.Instance.AddTask(Shot(camera, callback, delay));
        }

        private static IEnumerator Shot(Camera camera, Action<Texture2D> callback, float delay)
        {
            yield return new WaitForSeconds(delay);
            // With no camera or a non-positive aspect, this falls back to 16:9, so 720 high gives
            // 1280 wide.
            var aspect = camera && camera.aspect > 0 ? camera.aspect : 16f / 9f;
            callback(new Texture2D(Mathf.RoundToInt(Height * aspect), Height));
        }
    }
}
