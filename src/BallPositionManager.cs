/*
 * Shifts the object's world position by the given offset vector.
 */
using UnityEngine;

public class BallPositionManager : MonoBehaviour
{


    public void AddPositionToBall(Vector3 pos)
    {
        transform.position += pos;
    }
}
