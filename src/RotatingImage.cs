/*
 * Spins a UI Image about its forward axis while rotate is set, and snaps it back upright when
 * stopped. An object without an Image destroys itself on Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotatingImage : MonoBehaviour {
    public float speed = 1;
    public bool rotate = true;

    // Use this for initialization
    void Start () {
        if(GetComponent<Image>() == null) {
            Debug.LogError(GetType() + "| Start() - No image found, destroying");
            Destroy(gameObject);
        }
    }
	
	// Update is called once per frame
	void Update () {
        if(rotate) {

            // speed is turns per second: each second adds 360 × speed degrees.
            transform.Rotate(-Vector3.forward, Time.deltaTime * 360f * speed);
        }
	}

    public void StartRotate() {
        rotate = true;
    }

    public void StopRotate() {
        rotate = false;
        // Resetting to identity makes the image upright after every stop instead of leaving it at
        // its last angle.
        transform.rotation = Quaternion.identity;
    }
}
