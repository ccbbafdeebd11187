/*
 * When this collider touches an object tagged Axe, reports the hit to the local player; on other
 * players' copies the component removes itself at start.
 */
using UnityEngine;

public class AxeTriggerEnter : MonoBehaviour
{

    private PlayerNetworkManager player;

    void Start()
    {
        player = transform.parent.GetComponent<PlayerNetworkManager>();
        if (!player.isLocalPlayer)
            Destroy(this);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!player.isLocalPlayer)
            return;

        if (other.tag.Equals("Axe"))
        {
            player.HitedByAxe();
        }
    }
}
