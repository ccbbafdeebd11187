/*
 * Switches this object's Rigidbody to continuous collision detection as soon as the object wakes.
 */
using UnityEngine;

public class NastavenieHraca : MonoBehaviour
{
    public void Awake()
    {
        
        var rb = gameObject.GetComponent<Rigidbody>();
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
    }
}
