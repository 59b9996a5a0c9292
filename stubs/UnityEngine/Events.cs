// Stand-in for the Unity engine's UnityEngine.Events (UnityAction, UnityEvent<T0>) and UnityEngine.SceneManagement.SceneManager.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _listeners;

        public void AddListener(UnityAction<T0> call)
        {
            _listeners += call;
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            _listeners -= call;
        }

        public void Invoke(T0 arg0)
        {
            _listeners?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Stand-in only: the last scene asked for.
        public static string LastLoadedScene { get; private set; }

        /// <summary>
        /// Only records and logs the name; Unity replaces the loaded scenes with it.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            LastLoadedScene = sceneName;
            Debug.Log("加载场景: " + sceneName);
        }
    }
}
