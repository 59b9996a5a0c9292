/*
 * Passes each call straight to Unity Addressables and returns the operation handle unchanged, so
 * the caller handles completion, result and release through that handle.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Ixdelin.Util
{
    /// <summary>
    /// 按 key 加载/实例化/释放 Addressables 资源。
    /// </summary>
    public static class AddressableUtil
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key)
        {
            return Addressables.LoadAssetAsync<T>(key);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(string key)
        {
            return Addressables.InstantiateAsync(key);
        }

        public static void Release(AsyncOperationHandle handle)
        {
            Addressables.Release(handle);
        }
    }
}
