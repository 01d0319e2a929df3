using UnityEngine;

/// <summary>
/// The per-scene counterpart of Singleton: the instance lives in the loaded scene, is not created
/// when missing and goes with the scene, unless the instance calls DontDestroyOnLoad itself.
/// </summary>
public abstract class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_Instance = null;

    public static T Instance
    {
        get
        {
            // ReferenceEquals bypasses Unity's null overload; OnDestroy clears the field.
            if (ReferenceEquals(m_Instance, null))
            {
                m_Instance = FindObjectOfType(typeof(T)) as T;
            }
            return m_Instance;
        }
    }

    public static bool InstanceExist { get { return m_Instance != null; } }

    protected SceneSingleton() { }

    protected virtual void Awake()
    {
        if (m_Instance != null && !ReferenceEquals(m_Instance, this))
        {
            Debug.LogError("SceneSingleton Error: " + typeof(T) + " already defined!", this);
            // Removes only the duplicate component; its GameObject stays.
            Destroy(this);
            return;
        }

        m_Instance = this as T;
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
