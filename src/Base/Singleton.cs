/*
 * Gives each type T one lazily built, shared instance, created on first read of Instance while a
 * lock is held.
 */
using HotFix_Project.Util;

namespace HotFix_Project.Base
{
    public class Singleton<T> where T : new()
    {
        /// <summary>
        /// Each closed type, such as Singleton&lt;PoolsManager&gt;, has its own static instance and
        /// lock.
        /// </summary>
        protected static T instance;
       
       
        private static object locked = new object();  

        public static T Instance
        {
            get
            {
                lock(locked)
                {
                    if (instance == null)
                    {                       
                        Logs.Log("申请新的空间"+typeof(T).Name);
                        instance = new T();
                    }
                }
                return instance;
            }
        }
    }
}
