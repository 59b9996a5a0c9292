// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets.Addressables and
// UnityEngine.ResourceManagement.AsyncOperations handles): text assets read from a content folder the host names,
// instantiation gives a blank GameObject named after the key; operations complete on the next Engine.Step.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    internal interface IAsyncHandle
    {
        bool IsDone { get; }
    }

    // The shared state behind the handle structs.
    internal sealed class AsyncOp
    {
        private static List<AsyncOp> pending = new List<AsyncOp>();
        private readonly Func<object> _work;
        private Action _completed;
        internal object result;
        internal bool done;

        internal AsyncOp(Func<object> work)
        {
            _work = work;
            pending.Add(this);
        }

        internal void OnCompleted(Action callback)
        {
            if (done)
            {
                callback();
            }
            else
            {
                _completed += callback;
            }
        }

        internal void OffCompleted(Action callback)
        {
            _completed -= callback;
        }

        // Called by Engine.Step: everything started before this frame completes now.
        internal static void CompletePending()
        {
            var now = pending;
            pending = new List<AsyncOp>();
            foreach (var op in now)
            {
                op.result = op._work();
                op.done = true;
                foreach (Action callback in op._completed?.GetInvocationList() ?? new Delegate[0])
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }
    }

    public struct AsyncOperationHandle : IAsyncHandle
    {
        internal readonly AsyncOp op;

        internal AsyncOperationHandle(AsyncOp op)
        {
            this.op = op;
        }

        public bool IsDone => op != null && op.done;

        public object Result => op?.result;

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                var self = this;
                op.OnCompleted(() => value(self));
            }
            remove
            {
            }
        }
    }

    public struct AsyncOperationHandle<T> : IAsyncHandle
    {
        internal readonly AsyncOp op;

        internal AsyncOperationHandle(AsyncOp op)
        {
            this.op = op;
        }

        public bool IsDone => op != null && op.done;

        public T Result => op != null && op.result is T t ? t : default(T);

        public event Action<AsyncOperationHandle<T>> Completed
        {
            add
            {
                var self = this;
                op.OnCompleted(() => value(self));
            }
            remove
            {
            }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<T> handle)
        {
            return new AsyncOperationHandle(handle.op);
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // Stand-in only: the folder holding the loadable files (named by the host).
        public static string ContentFolder { get; set; } = ".";

        // A TextAsset from <ContentFolder>/<key>, <key>.txt or <key>.json; any other type or a missing file gives a null Result.
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var k = key.ToString();
            return new AsyncOperationHandle<T>(new AsyncOp(() =>
            {
                if (typeof(T) == typeof(TextAsset))
                {
                    foreach (var file in new[] { k, k + ".txt", k + ".json" })
                    {
                        var path = Path.Combine(ContentFolder, file);
                        if (File.Exists(path))
                        {
                            return new TextAsset(File.ReadAllText(path)) { name = k };
                        }
                    }
                }
                Debug.LogWarning("找不到资源: " + k + " (" + typeof(T).Name + ")");
                return null;
            }));
        }

        // A blank GameObject named after the key stands for the prefab instance.
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key)
        {
            var k = key.ToString();
            return new AsyncOperationHandle<GameObject>(new AsyncOp(() => new GameObject(k)));
        }

        // Nothing is cached in the stand-in, so releasing frees nothing.
        public static void Release(AsyncOperationHandle handle)
        {
        }
    }
}
