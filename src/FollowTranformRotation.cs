using UnityEngine;

public class FollowTranformRotation : MonoBehaviour {

    public Transform followedTransform;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        //sucasne nastavenie rotácie
        transform.rotation = followedTransform.rotation;

	}
}
