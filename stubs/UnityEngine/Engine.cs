// Stand-in for the Unity engine's player loop (UnityEngine.Time, Coroutine, WaitForSeconds, MonoBehaviour.Start and Update calls)
// plus the stand-in-only Engine.Step that advances one frame, and small engine statics (Debug, Application, Input, Random).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // One frame: time advances, pending Addressables operations complete, Update() runs on active enabled
        // MonoBehaviours (Start() once before their first Update()), then waiting coroutines resume.
        public static void Step(float deltaTime)
        {
            // Any step length is used as given, unlike Unity, which caps deltaTime at
            // Time.maximumDeltaTime.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.timeD += Time.deltaTime;
            Time.frameCount++;
            AsyncOp.CompletePending();
            foreach (var go in Object.world.ToArray())
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb && mb.enabled && go.activeInHierarchy)
                    {
                        if (!mb.started)
                        {
                            mb.started = true;
                            Run(mb, "Start");
                        }
                        Run(mb, "Update");
                    }
                }
            }
            foreach (var co in coroutines.ToArray())
            {
                if (!co.done && (!co.owner || !co.owner.gameObject.activeInHierarchy))
                {
                    co.done = true;
                }
                if (!co.done && co.Ready())
                {
                    co.Resume();
                }
            }
            coroutines.RemoveAll(co => co.done);
        }

        private static void Run(MonoBehaviour mb, string name)
        {
            if (!methods.TryGetValue((mb.GetType(), name), out var m))
            {
                for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                methods[(mb.GetType(), name)] = m;
            }
            try
            {
                m?.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public static class Time
    {
        internal static double timeD;
        public static float deltaTime { get; internal set; }
        public static float time => (float)timeD;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    // Counts scaled time (Time.time).
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside) and what the top one waits for.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private double _until;
        private int _frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        // Never resumes in the frame it yielded; then by what was yielded.
        internal bool Ready()
        {
            if (Time.frameCount <= _frame)
            {
                return false;
            }
            switch (_wait)
            {
                case WaitForSeconds _:
                    return Time.timeD >= _until;
                case Coroutine c:
                    return c.done;
                case IAsyncHandle h:
                    return h.IsDone;
                default:
                    return true;
            }
        }

        internal void Resume()
        {
            while (!done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    done = _stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = top.Current;
                _frame = Time.frameCount;
                if (_wait is WaitForSeconds w)
                {
                    _until = Time.timeD + w.seconds;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Messages go to standard output with a text prefix, unlike Unity, which sends them to its
    /// console and log with their log type.
    /// </summary>
    public static class Debug
    {
        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Console.WriteLine(Text(message));
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[警告] " + Text(message));
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[错误] " + Text(message));
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        // Settable in the stand-in; the host runs as the Windows editor unless told otherwise.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }
    }

    // Only named through an alias by the hot-fix; no members are called.
    public static class Random
    {
    }
}
