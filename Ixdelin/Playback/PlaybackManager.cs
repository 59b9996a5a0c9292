// 录像回放：读入 JSON 录像（FSPData），逐帧按时间插值移动场景中的车，播放期间 isPlaybackState 为 true。
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Ixdelin.Playback
{
    public class PlaybackManager : MonoBehaviour
    {
        private static PlaybackManager _instance;

        /// <summary>
        /// 首次使用（或物体被销毁后）时挂到一个隐藏物体上。
        /// </summary>
        public static PlaybackManager instance
        {
            get
            {
                // Unity's bool check is also false for a destroyed component, so the getter builds
                // a new one after destruction.
                if (!_instance)
                {
                    _instance = new GameObject("PlaybackManager").AddComponent<PlaybackManager>();
                }

                return _instance;
            }
        }

        public bool isPlaybackState;

        public void DeserializeObjectJson(string json)
        {
            // Null or empty text counts as no data, the same as a recording without frames.
            FSPData data = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<FSPData>(json);
            if (data == null || data.frames == null || data.frames.Count == 0)
            {
                Debug.LogError("回放数据为空");
                return;
            }

            RCC_CarControllerV3 car = FindObjectOfType<RCC_CarControllerV3>();
            if (!car)
            {
                Debug.LogError("场景中没有回放的车辆");
                return;
            }

            // Replaces any playback in progress; the stopped coroutine never reaches its end, so
            // isPlaybackState simply stays true.
            StopAllCoroutines();
            isPlaybackState = true;
            Debug.Log("开始回放，共" + data.frames.Count + "帧");
            StartCoroutine(Play(car, data.frames));
        }

        private IEnumerator Play(RCC_CarControllerV3 car, List<FSPFrame> frames)
        {
            // The playback clock counts seconds from 0, not from the first t: a first frame at t=2
            // is held still for two seconds.
            float time = 0;
            int index = 0;
            while (true)
            {
                // Index ends at the last frame whose t is at most time (or at 0), skipping several
                // frames when one engine frame covers them.
                while (index < frames.Count - 1 && frames[index + 1].t <= time)
                {
                    index++;
                }

                // Past the last keyframe: snap to it, zero the shown speed and stop; a one-frame
                // recording stops on the first pass.
                if (index == frames.Count - 1)
                {
                    Apply(car, frames[index], frames[index], 0);
                    car.speed = 0;
                    break;
                }

                FSPFrame a = frames[index];
                FSPFrame b = frames[index + 1];
                // E.g. a.t=1, b.t=3, time=2.5 gives 0.75; equal times jump straight to b.
                float k = b.t > a.t ? Mathf.Clamp01((time - a.t) / (b.t - a.t)) : 1;
                Apply(car, a, b, k);
                // 仪表盘显示录像里这一段的车速（km/h）
                car.speed = b.t > a.t ? Vector3.Distance(ToVector(a.position), ToVector(b.position)) / (b.t - a.t) * 3.6f : 0;
                yield return null;
                time += Time.deltaTime;
            }

            isPlaybackState = false;
            Debug.Log("回放结束");
        }

        private static void Apply(RCC_CarControllerV3 car, FSPFrame a, FSPFrame b, float k)
        {
            Vector3 from = ToVector(a.position);
            car.transform.position = from + (ToVector(b.position) - from) * k;
            car.transform.eulerAngles = new Vector3(
                LerpAngle(a.rotation[0], b.rotation[0], k),
                LerpAngle(a.rotation[1], b.rotation[1], k),
                LerpAngle(a.rotation[2], b.rotation[2], k));
        }

        private static Vector3 ToVector(float[] values)
        {
            return new Vector3(values[0], values[1], values[2]);
        }

        /// <summary>
        /// 按最短方向插值角度（如 350 到 10 经过 0）。
        /// </summary>
        private static float LerpAngle(float a, float b, float k)
        {
            // Folds b - a into [-180, 180): a=350, b=10 gives 20, so k=1 yields 370, the same
            // heading as 10.
            float delta = ((b - a) % 360 + 540) % 360 - 180;
            return a + delta * k;
        }
    }
}
