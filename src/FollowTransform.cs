using UnityEngine;
using Barebones.Networking;

public class FollowTransform : MonoBehaviour {
	//transform ktory sa bude followovat
	//dolezite ben pri stikcbale
	public Transform followedTransform;
	// sucasne nastavovanie polohy followovaneho transformu
	void Update () {
		transform.position = followedTransform.position;
	}
}
