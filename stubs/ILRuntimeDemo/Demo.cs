// Stand-in for the ILRuntime demo host classes the demo scripts call (CLRBindingTestClass, CoroutineDemo, TestClassBase,
// SomeMonoBehaviour; global namespace).
using System.Collections;
using UnityEngine;

public class CLRBindingTestClass
{
    // A small computation whose per-call cost the binding test measures.
    public static int DoSomeTest(int a, int b)
    {
        return a + b;
    }
}

// Runs hot-fix coroutines on a hidden engine object.
public class CoroutineDemo : MonoBehaviour
{
    private static CoroutineDemo instance;

    public static CoroutineDemo Instance
    {
        get
        {
            if (!instance)
            {
                instance = new GameObject("CoroutineDemo").AddComponent<CoroutineDemo>();
            }
            return instance;
        }
    }

    public void DoCoroutine(IEnumerator coroutine)
    {
        StartCoroutine(coroutine);
    }
}

public abstract class TestClassBase
{
    public virtual int Value { get; set; }

    public virtual void TestVirtual(string str)
    {
        Debug.Log("!! TestClassBase.TestVirtual, str = " + str);
    }

    public abstract void TestAbstract(int gg);
}

// Logs once a second of game time while active.
public class SomeMonoBehaviour : MonoBehaviour
{
    private float _lastLog = -1f;

    private void Update()
    {
        if (_lastLog < 0 || Time.time - _lastLog >= 1f)
        {
            _lastLog = Time.time;
            Debug.Log("!! SomeMonoBehaviour.Update, t=" + Time.time);
        }
    }
}
