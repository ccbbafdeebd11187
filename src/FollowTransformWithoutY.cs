using UnityEngine;
using Barebones.Networking;

public class FollowTransformWithoutY : MonoBehaviour {
	//transform ktory sa bude followovat
	//dolezite ben pri stikcbale
	public Transform followedTransform;
	// sucasne nastavovanie polohy followovaneho transformu
	public void Update () {
		transform.position = new Vector3(followedTransform.position.x,transform.position.y,followedTransform.position.z);
	}
}
