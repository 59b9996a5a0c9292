/*
 * Writes one fixed message to the Unity Console through Debug.Log.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class TestCLRRedirection
    {
        public static void RunTest()
        {
            Debug.Log("看看这行的详细Log信息");
        }
    }
}
