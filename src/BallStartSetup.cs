/*
 * Sets up the ball's Rigidbody at start with continuous collision detection and a low sleep
 * threshold, and caps its angular velocity. If either setter runs before Start, Start keeps that
 * setter's cap instead of overwriting it with maxAngVel; the setters fetch the Rigidbody
 * themselves for that case.
 */
using UnityEngine;

public class BallStartSetup : MonoBehaviour
{
    private bool zmenenePredStartom = false;
    private Rigidbody rb;
    public float maxAngVel = 140;
    public float maxAngVelRandom = 7;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        if (!zmenenePredStartom)
            rb.maxAngularVelocity = maxAngVel;


        rb.sleepThreshold = 0.005f;
    }

    public void SetPhysicsToBall()
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        rb.maxAngularVelocity = maxAngVel;
        zmenenePredStartom = true;
    }
    public void SetPhysicsToRandomObject()
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        rb.maxAngularVelocity = maxAngVelRandom;
        zmenenePredStartom = true;
    }
}
