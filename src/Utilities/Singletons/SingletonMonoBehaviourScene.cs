using UnityEngine;

namespace Utilities.Singletons
{
    /// <summary>
    /// One instance per type for the life of its scene: registered on Awake, cleared on destroy.
    /// Never created on demand, so instance is null while the scene has none.
    /// </summary>
    public class SingletonMonoBehaviourScene<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T _instance;

        public static T instance { get { return _instance; } }

        protected virtual void Awake()
        {
            _instance = (T)(object)this;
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
