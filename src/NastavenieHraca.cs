/*
 * Switches this object's Rigidbody to continuous collision detection as soon as the object wakes.
 */
using UnityEngine;

public class NastavenieHraca : MonoBehaviour
{
    public void Awake()
    {
        
        var hra = gameObject.GetComponent<Rigidbody>();
        hra.collisionDetectionMode = CollisionDetectionMode.Continuous;
    }
}
