using UnityEngine;

namespace Garnodor
{
    /// <summary>
    /// Runs coroutines for plain classes, on a GameObject of its own that is kept across scenes.
    /// </summary>
    public class CoroutineManager : MonoBehaviour
    {
        private static CoroutineManager instance;

        public static CoroutineManager GetInstance()
        {
            if (instance == null)
            {
                GameObject gameObject = new GameObject("CoroutineManager");
                DontDestroyOnLoad(gameObject);
                instance = gameObject.AddComponent<CoroutineManager>();
            }
            return instance;
        }
    }
}
