/*
 * Spins a Rigidbody at a constant rate through physics steps, with the rate given per axis in
 * degrees per second.
 */
using UnityEngine;

[ RequireComponent(typeof(Rigidbody)) ]
public class RotateScript : MonoBehaviour {

    public Vector3 rotation = new Vector3(0, 40, 0);

    Rigidbody rb;

    // Use this for initialization
    void Start () {
        rb = GetComponent<Rigidbody>();
    }

    private void FixedUpdate() {
        // Scaling the per-second rotation by the step time gives this step's increment. For
        // example, 40 × 0.02 gives 0.8 degrees about Y.
        Quaternion rotationQuaternion = Quaternion.Euler(rotation * Time.deltaTime);

        rb.MoveRotation(rb.rotation * rotationQuaternion);
    }

}
