/*
 * Lazily builds one shared T with its parameterless constructor on the first read of Instance.
 */
namespace Ixdelin.Base
{
    /// <summary>
    /// 单例基类: 第一次读取 Instance 时创建唯一的 T。
    /// 需要每帧工作的类(TaskManager、TimeManager 等)自己挂到引擎的隐藏运行对象上。
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                // A value-type T is never null, so it keeps its default.
                if (_instance == null)
                {
                    _instance = new T();
                }

                return _instance;
            }
        }
    }
}
