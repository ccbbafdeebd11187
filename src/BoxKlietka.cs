/*
 * When the local player's ball leaves this trigger volume, it is reset to its last position; other
 * balls are ignored.
 */
using UnityEngine;

public class BoxKlietka : MonoBehaviour
{
    public void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Ball")
        {
            PlayerSyncPosition player = other.transform.parent.GetComponent<PlayerSyncPosition>();
            if (player != null && player.isLocalPlayer)
            {
                player.ResetBallToLastPosition();
            }
        }
    }
}
