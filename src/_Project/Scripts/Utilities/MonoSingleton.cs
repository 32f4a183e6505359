/*
 * The first instance to run Awake becomes Instance, and any later one destroys its whole
 * GameObject. Subclasses overriding Awake must call base.Awake.
 */
using UnityEngine;

namespace _Project.Scripts.Utilities
{
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this as T;
        }
    }
}
