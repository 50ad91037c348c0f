using UnityEngine;

/// <summary>
/// Base for singleton managers that are created on first access rather than placed by hand.
/// </summary>
abstract public class Manager : MonoBehaviour {
    
        abstract protected void Init();

        static protected bool shuttingDown = false;
        static public bool ShuttingDown { get { return Manager.shuttingDown; } private set { } }

        // Use this to create the members of the manager
        // If you wait to do it in Awake, members may get accessed
        // by other awake calls before their awake is called.
        static protected T GetInstance<T>(ref T instance) where T : Manager
        {
            if (instance == null)
            {
                // Reuses a scene object named after the type. Otherwise it creates one under a
                // shared "Managers" parent, creating that parent if needed.
                GameObject obj = GameObject.Find(typeof(T).ToString());
                if (obj == null)
                {
                    GameObject parent = GameObject.Find("Managers");
                    if (parent == null)
                    {
                        parent = new GameObject("Managers");
                    }
                    obj = new GameObject(typeof(T).ToString());
                    obj.transform.parent = parent.transform;
                }
                instance = obj.GetComponent<T>();
                if (instance == null)
                {
                    instance = obj.AddComponent<T>();
                }

                // Runs only when no instance was cached, so each cached instance is initialised
                // once.
                instance.Init();

            }
            return instance;
        }

        protected virtual void OnDestroy()
        {
            // The flag is static, so destroying any one manager marks every manager as shutting
            // down.
            shuttingDown = true;
        }

    }
