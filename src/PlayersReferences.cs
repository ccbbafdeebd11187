/*
 * Empty component; its Start and Update do nothing.
 */
using UnityEngine;

public class PlayersReferences : MonoBehaviour
{
    void Start()
    {
    }

    private void Update()
    {
    }
}
