/*
 * Swings the object around a pivot a fixed yOffset below its start position each frame, and tilts
 * it according to its horizontal offset from that pivot.
 */
using UnityEngine;

public class RotateArroundImage : MonoBehaviour {


    public float yOffset = 30;
    public float speed = 200;
    Vector3 Pivot;
    Quaternion startRotation;

    // Use this for initialization
    void Start () {
        Pivot = transform.position;
        Pivot.y -= yOffset;
        startRotation = transform.rotation;
    }
	
	// Update is called once per frame
	void Update () {
        transform.RotateAround(Pivot, -transform.forward, speed * Time.deltaTime );
        // The rotation is rebuilt from the start rotation every frame rather than accumulated. The
        // roll is 3 degrees per unit of x offset from the pivot, so 10 units to the right gives 30
        // degrees.
        transform.rotation = startRotation * Quaternion.Euler( new Vector3(0, 0, (transform.position.x - Pivot.x) * 3 ) );
	}
}
