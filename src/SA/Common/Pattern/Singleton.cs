#region

using UnityEngine;

#endregion


namespace SA.Common.Pattern
{
    /// <summary>
    /// Lazy singleton. It uses an active instance found in the scene, or else creates a GameObject
    /// named after the type.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        private static bool applicationIsQuitting;

        protected Singleton() {}

        public static T Instance
        {
            get
            {
                // Once any instance has been destroyed, or the app is quitting, this returns null
                // rather than creating a new object. Callers must handle null.
                if (applicationIsQuitting)
                {
                    return null;
                }

                if (_instance == null)
                {
                    // FindObjectOfType only returns active objects, so an inactive one in the
                    // scene is not found and a second one is created.
                    _instance = FindObjectOfType(typeof(T)) as T;
                    if (_instance == null)
                    {
                        _instance = new GameObject().AddComponent<T>();
                        _instance.gameObject.name = _instance.GetType().FullName;
                    }
                }


                return _instance;
            }
        }


        public static bool HasInstance
        {
            get
            {
                return !IsDestroyed;
            }
        }


        public static bool IsDestroyed
        {
            get
            {
                // Unity's == treats a destroyed component as null, so this also reports true after
                // destruction. It never creates an instance.
                if (_instance == null)
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        ///     When Unity quits, it destroys objects in a random order.
        ///     In principle, a Singleton is only destroyed when application quits.
        ///     If any script calls Instance after it have been destroyed,
        ///     it will create a buggy ghost object that will stay on the Editor scene
        ///     even after stopping playing the Application. Really bad!
        ///     So, this was made to be sure we're not creating that buggy ghost object.
        /// </summary>
        protected virtual void OnDestroy()
        {
            _instance = null;
            // This is set on any destroy, including a scene unload during play. After that,
            // Instance stays null for the rest of the run.
            applicationIsQuitting = true;
        }


        protected virtual void OnApplicationQuit()
        {
            _instance = null;
            applicationIsQuitting = true;
        }
    }
}
