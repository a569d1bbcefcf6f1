using UnityEngine;

/// <summary>
/// Base of the scene's single components. Instance finds the scene's T the first time it is read,
/// and again after that object is destroyed.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }
}
