using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// Skript na hlavnom canvase
/// </summary>
public class MainCanvasScript : MonoBehaviour
{
    private static MainCanvasScript Singleton;

    // Use this for initialization
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (Singleton != null)
        {
            Debug.LogWarning(GetType() + " | singleton uz existuje, nicim GO: " + gameObject);
            Destroy(gameObject);
            return;
        }
        Singleton = this;
    }
}
