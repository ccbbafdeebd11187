/*
 * Copies the inspector's scoreboard parent into a static field on Awake so other code can reach
 * it.
 */
using UnityEngine;

public class References : MonoBehaviour
{
    public GameObject playersScoreBoardParent1;
    public static GameObject playersScoreBoardParent;
    private void Awake()
    {
        playersScoreBoardParent = playersScoreBoardParent1;
    }
}
