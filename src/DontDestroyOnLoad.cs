/*
 * Keeps this game object across scene loads when the flag is set.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    public bool dontDestroyOnLoad = true;

    void Start()
    {
        if (dontDestroyOnLoad)
            DontDestroyOnLoad(gameObject);
    }
}
