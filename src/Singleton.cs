using UnityEngine;

/// Generieke Singleton klasse voor MonoBehaviour
/// Als je de MonoBehaviour van Singleton afleidt, kun je de instantie altijd ophalen met: NaamClasse.Instance
/// <summary>
/// Generieke Singleton klasse voor MonoBehaviour
/// 
/// Zie: http://wiki.unity3d.com/index.php?title=Singleton
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Lazily found or created. The lock guards the lookup and the creation.
    /// </summary>
    private static T _instance;

    private static object _lock = new object();
    private static bool applicationIsQuitting = false;

    public static T Instance
    {
        get
        {
            // Once the application quits this returns null, so an object touched during
            // shutdown does not respawn a new manager.
            if (applicationIsQuitting)
            {
                Debug.LogWarning("[Singleton] Instance '" + typeof(T) + "' is al verwijderd. Zal geen nieuwe aanmaken - return null.");
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // With duplicates in the scene it logs an error and returns the first one
                    // found.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[Singleton] Instance '" + typeof(T) +
                           "' staat meerdere keren in de scene, probeer de scene te heropenen of verwijder een instance.");
                        return _instance;
                    }

                    // If none exists in the scene, a persistent GameObject holding the component
                    // is created.
                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();

                        _instance = singleton.AddComponent<T>();
						singleton.name = "Manager " + typeof(T).ToString();
                        DontDestroyOnLoad(singleton);
                    }
                }

                return _instance;
            }
        }
    }
    public void OnApplicationQuit()
    {
        // Set at quit only, so an instance destroyed while the game runs is found or made again.
        applicationIsQuitting = true;
    }
}
