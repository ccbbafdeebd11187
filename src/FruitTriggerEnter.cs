using UnityEngine;
using UnityEngine.Networking;

public class FruitTriggerEnter : NetworkBehaviour
{
    private PlayerNetworkManager player;

    // Use this for initialization
    void Start()
    {
        player = transform.parent.GetComponent<PlayerNetworkManager>();
        if (!player.isLocalPlayer)
            Destroy(this);
    }

    /// <summary>
    /// Při kolizii najde tag fruit - zničí ho a hráčovi zvýší skóre
    /// </summary>
    /// <param name="col">Colider, ktorým narazila pri kolízii s niečím</param>
    void OnTriggerEnter(Collider col)
    {
        if (!player.isLocalPlayer)
            return;

        if (col.transform.tag == "Fruit")
        {
            player.CmdDestroyObject(col.transform.gameObject);
            player.playerNetworkStats.FruitHited();
        }
    }
}
