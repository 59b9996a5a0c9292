/*
 * Attaches MonoBehaviour components to a GameObject the caller supplies. RunTest adds
 * SomeMonoBehaviour. RunTest2 adds SomeMonoBehaviour2, reads it back, logs it and calls its Test2.
 */
using UnityEngine;

namespace HotFix_Project
{
    class SomeMonoBehaviour2 : MonoBehaviour
    {
        public GameObject TargetGO;
        public Texture2D Texture;

        public void Test2()
        {
            UnityEngine.Debug.Log("!!! SomeMonoBehaviour2.Test2");
        }
    }

    public class TestMonoBehaviour
    {
        public static void RunTest(GameObject go)
        {
            go.AddComponent<SomeMonoBehaviour>();
        }
        public static void RunTest2(GameObject go)
        {
            go.AddComponent<SomeMonoBehaviour2>();
            // GetComponent returns the first SomeMonoBehaviour2 on the object, so it may be a copy
            // added by an earlier call.
            var mb = go.GetComponent<SomeMonoBehaviour2>();
            Debug.Log("!!!TestMonoBehaviour.RunTest2 mb= " + mb);
            mb.Test2();
        }
    }
}
