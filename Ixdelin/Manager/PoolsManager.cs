/*
 * Pools GameObject copies by name. CreateSubPool registers an original; Spawn pops a live copy
 * from that pool's free stack or instantiates a new one; DeSpawn deactivates an object and pushes
 * it back. The _owners map records which pool each instantiated copy came from. DeSpawn relies on
 * it, so objects that were never spawned are only hidden and never pooled.
 */
using System.Collections.Generic;
using Ixdelin.Base;
using UnityEngine;

namespace Ixdelin.Manager
{
    /// <summary>
    /// 对象池: 每个子池按名字保存一个原物体, Spawn 复用回收的副本或新复制一个, DeSpawn 隐藏并回收。
    /// </summary>
    public class PoolsManager : Singleton<PoolsManager>
    {
        private class SubPool
        {
            public GameObject original;

            public readonly Stack<GameObject> free = new Stack<GameObject>();
        }

        private readonly Dictionary<string, SubPool> _pools = new Dictionary<string, SubPool>();

        // 每个复制出来的物体属于哪个子池
        private readonly Dictionary<GameObject, SubPool> _owners = new Dictionary<GameObject, SubPool>();

        /// <summary>
        /// 建立子池; 同名子池已存在时保留原来的。
        /// </summary>
        public void CreateSubPool(string name, GameObject original)
        {
            if (!_pools.ContainsKey(name))
            {
                _pools[name] = new SubPool {original = original};
            }
        }

        public GameObject Spawn(string name)
        {
            // Throws KeyNotFoundException if no sub-pool of that name was created.
            var pool = _pools[name];
            while (pool.free.Count > 0)
            {
                // Stack order means the most recently despawned copy is reused first.
                var go = pool.free.Pop();
                // 已被销毁的副本不再使用
                if (go)
                {
                    go.SetActive(true);
                    return go;
                }

                // A destroyed copy tests false in Unity, but it is still the same reference, so
                // its stale owner entry is removed here.
                _owners.Remove(go);
            }

            // The original itself is never handed out, only copies of it.
            var copy = Object.Instantiate(pool.original);
            copy.SetActive(true);
            _owners[copy] = pool;
            return copy;
        }

        /// <summary>
        /// 隐藏物体并放回它所属的子池(从父物体下移出); 不是池里复制出来的物体只隐藏。
        /// </summary>
        public void DeSpawn(GameObject go)
        {
            go.SetActive(false);
            // Contains stops a repeated DeSpawn from pushing the same object twice, which would
            // hand it out to two callers; the check scans the whole stack.
            if (_owners.TryGetValue(go, out var pool) && !pool.free.Contains(go))
            {
                // Spawn never restores a parent, so a reused copy comes back at the scene root.
                go.transform.SetParent(null);
                pool.free.Push(go);
            }
        }
    }
}
