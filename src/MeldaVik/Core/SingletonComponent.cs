using UnityEngine;

namespace MeldaVik.Core
{
    /// <summary>
    /// A component with one live instance. It registers itself when it wakes; when none is alive,
    /// asking for it creates a GameObject carrying it.
    /// </summary>
    public abstract class SingletonComponent<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        protected static T _Instance
        {
            get
            {
                // Unity's null check is also true for a destroyed component, so a new one is
                // created then.
                if (_instance == null)
                {
                    // AddComponent runs Awake at once, and Awake also assigns _instance.
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return _instance;
            }
            set { _instance = value; }
        }

        public static bool IsAlive
        {
            // Unlike _Instance, this never creates the component.
            get { return _instance != null; }
        }

        protected virtual void Awake()
        {
            // A second copy removes only itself, not its GameObject.
            if (_instance != null && _instance != this)
            {
                Destroy(this);
                return;
            }
            _instance = this as T;
        }
    }
}
