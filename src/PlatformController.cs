/*
 * While touching an object named exactly "platform", this object becomes its child and rides
 * along. On leaving contact it returns to the parent recorded in Awake, which GetDefaultParent
 * exposes.
 */
using UnityEngine;

public class PlatformController : MonoBehaviour
{
    private Transform defaultParent;

    private void Awake()
    {
        defaultParent = transform.parent;
    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.transform.name.Equals("platform"))
        {
            transform.SetParent(collision.transform);
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.transform.name.Equals("platform"))
        {
            transform.SetParent(defaultParent);
        }
    }

    public Transform GetDefaultParent()
    {
        return defaultParent;
    }

}
