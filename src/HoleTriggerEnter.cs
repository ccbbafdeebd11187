/*
 * For the local player only, entering a trigger tagged Hole reports the hit and plays the hole
 * sound. Other players' copies remove this component in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class HoleTriggerEnter : MonoBehaviour {
	public SoundManager soundManager;
	private PlayerNetworkManager player;

    void OnTriggerEnter (Collider col)
    {
		if (!player.isLocalPlayer)
			return;
		
        if (col.transform.tag == "Hole")
        {

			player.HoleHited ();
			soundManager.PlayHoleSound ();
        }
	}
	// Use this for initialization
	void Start () {
		player = transform.parent.GetComponent<PlayerNetworkManager>();
		if (!player.isLocalPlayer)
			Destroy(this);
	}
}
