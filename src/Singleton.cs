/*
 * Keeps one component instance per type T. Instance returns the cached one, otherwise one found in
 * the scene, otherwise a new persistent GameObject with T added. Awake registers the first
 * instance and destroys later duplicate components, and OnDestroy clears the cache only for the
 * registered one.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_Instance = null;

    public static T Instance
    {
        get
        {
            // ReferenceEquals tests for a real null reference and bypasses Unity's overloaded null
            // comparison.
            if (ReferenceEquals(m_Instance, null))
            {
                m_Instance = FindObjectOfType(typeof(T)) as T;

                if (ReferenceEquals(m_Instance, null))
                {
                    var obj = new GameObject("_Singleton_" + typeof(T).Name);
                    DontDestroyOnLoad(obj);

                    m_Instance = obj.AddComponent<T>();
                }
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// Uses Unity's comparison, so a destroyed instance counts as absent; unlike Instance, it never
    /// creates one.
    /// </summary>
    public static bool InstanceExist { get { return m_Instance != null; } }

    protected Singleton() { }

    protected virtual void Awake()
    {
        if (m_Instance != null)
        {
            Debug.LogError("Singleton Error: " + typeof(T) + " already defined!", this);
            // Destroys only this component; the duplicate's GameObject remains.
            Destroy(this);
            return;
        }

        m_Instance = this as T;
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void OnDestroy()
    {
        // A removed duplicate leaves the instance in place.
        if (ReferenceEquals(m_Instance, this))
        {
            m_Instance = null;
        }
    }
}
