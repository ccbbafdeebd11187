/*
 * Adjusts the local player's ball physics. It damps slow rolling on nearly flat track surfaces,
 * suspends that damping for one second after a shot, and scales drag and velocity when the ball
 * enters sand or water. Sand entry and exit multiply and then divide by the same factors, so they
 * must come in pairs to restore the original drag. The same factors are applied to the
 * PhysicsTesting singleton when one exists.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Rigidbody))]
public class BallSlowing : MonoBehaviour
{

    private bool isWaiting = false;

    public Rigidbody rb;

    private AngleCalculator angleCalc;

    private PhysicMaterial physMatSphere;
    private PhysicMaterial physMatMesh;

    public float velocityToSlow = 0.5f;
    public float lerpingTime = 0.3f;
    public float uholNaLerp = 2f;

    [Space]
    public float sandDragMultiplier = 5;
    public float sandYVelMultiplier = 0.3f;
    public float waterVelMultiplier = 0.1f;

    void Start()
    {
        if (!transform.parent.GetComponent<PlayerNetworkManager>().isLocalPlayer)
        {
            Destroy(this);
        }
        rb = GetComponent<Rigidbody>();
        angleCalc = GetComponent<AngleCalculator>();
        physMatSphere = GetComponent<SphereCollider>().material;
        physMatMesh = GetComponent<MeshCollider>().material;
    }

    void FixedUpdate()
    {

    }

    public void OnCollisionStay(Collision col)
    {
        if (col.transform.tag == "Draha" && !isWaiting && angleCalc.GetAngle() < uholNaLerp)
        {
            // Below velocityToSlow, velocity is lerped toward zero on every contact-stay callback;
            // with lerpingTime 0.3 it keeps 70% each time.
            if (rb.velocity.magnitude <= velocityToSlow)
            {
                rb.velocity = Vector3.Lerp(rb.velocity, Vector3.zero, lerpingTime);
            }
        }
    }

    public void WasShooted()
    {
        StartCoroutine(WaitForSlowing());
    }

    IEnumerator WaitForSlowing()
    {
        isWaiting = true;
        yield return new WaitForSeconds(1);
        isWaiting = false;
    }

    public void SandEnter()
    {
        if (PhysicsTesting.singleton)
        {
            // Linear drag is scaled by the multiplier times 100, so with 5 it grows 500-fold while
            // angular drag grows only fivefold.
            PhysicsTesting.singleton.drag *= (sandDragMultiplier * 100);
            PhysicsTesting.singleton.angularDrag *= sandDragMultiplier;
        }
        rb.drag *= (sandDragMultiplier * 100);
        rb.angularDrag *= sandDragMultiplier;
        rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y * sandYVelMultiplier, rb.velocity.z);
    }
    public void SandLeave()
    {
        if (PhysicsTesting.singleton)
        {
            PhysicsTesting.singleton.drag /= (sandDragMultiplier * 100);
            PhysicsTesting.singleton.angularDrag /= sandDragMultiplier;
        }
        rb.drag /= (sandDragMultiplier * 100);
        rb.angularDrag /= sandDragMultiplier;
    }
    public void WaterEnter()
    {
        rb.velocity *= waterVelMultiplier;
    }
}
