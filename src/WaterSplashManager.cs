using UnityEngine;

/// <summary>
/// Shows a water splash where a ball fell into the water.
/// </summary>
public class WaterSplashManager : MonoBehaviour
{
    public static WaterSplashManager singleton;

    public GameObject splashPrefab;

    void Awake()
    {
        singleton = this;
    }

    public void ShowSplash(Vector3 position)
    {
        Instantiate(splashPrefab, position, Quaternion.identity);
    }
}
