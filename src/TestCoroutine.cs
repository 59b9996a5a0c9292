/*
 * Passes an iterator to CoroutineDemo.Instance.DoCoroutine. The iterator logs Time.time, yields a
 * three-second WaitForSeconds, and then logs the time again.
 */
using System.Collections;
using UnityEngine;

namespace HotFix_Project
{
    public class TestCoroutine
    {
        public static void RunTest()
        {
            CoroutineDemo.Instance.DoCoroutine(Coroutine());
        }

        private static IEnumerator Coroutine()
        {
            UnityEngine.Debug.Log("开始协程,t=" + Time.time);
            yield return new WaitForSeconds(3);
            UnityEngine.Debug.Log("等待了3秒,t=" + Time.time);
        }
    }
}
