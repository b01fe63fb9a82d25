using UnityEngine;

namespace Utilities.Singletons
{
    /// <summary>
    /// One instance per type. instance finds the object in the scene, or creates a GameObject named
    /// after the type to hold it. The first to Awake registers; a later one destroys its object.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        CreateInstance();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Kept across scene loads unless a subclass says otherwise.
        /// </summary>
        public virtual bool dontDestroyOnLoad { get { return true; } }

        public static T CreateInstance()
        {
            if (_instance == null)
            {
                // Awake runs inside AddComponent and registers the new component.
                new GameObject(typeof(T).Name).AddComponent<T>();
            }

            return _instance;
        }

        protected virtual void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = (T)(object)this;

            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
