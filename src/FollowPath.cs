/*
 * Drives a platform along the waypoints of a PathDefinition, but only where RoundManager.singleton
 * exists; anywhere else the component destroys itself. Start snaps the object to the first
 * waypoint and caches its Rigidbody. Each FixedUpdate then steps toward the current waypoint and
 * advances the enumerator once the object is within MaxDistanceToGoal of it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FollowPath : MonoBehaviour
{
    public enum FollowType
    {
        MoveTowards,
        Lerp
    }

    public FollowType type = FollowType.MoveTowards;
    public PathDefinition path;
    public float speed = 1f;
    public float MaxDistanceToGoal = .1f;

    IEnumerator<Transform> _currentPoint;
    Rigidbody rb;

    public void Start()
    {
        if (path == null)
        {
            Debug.LogError("path can not be null", gameObject);
            return;
        }

        if (!RoundManager.singleton)
        {
            Debug.LogWarning("Nie som na serveri, takze sa nejazdi po ceste. Vsetko zabezpeci server, nicim " + GetType());
            Destroy(this);
            return;
        }

        _currentPoint = path.GetPathEnumerator();
        // The enumerator starts before its first element, so this call is needed before Current is
        // read. With no points Current stays null and FixedUpdate does nothing.
        _currentPoint.MoveNext();

        if (_currentPoint.Current == null)
            return;

        transform.position = _currentPoint.Current.position;
        rb = GetComponent<Rigidbody>();
    }

    public void FixedUpdate()
    {
        if (_currentPoint == null || _currentPoint.Current == null)
            return;

        // MoveTowards moves a fixed speed × deltaTime per tick through the Rigidbody. Lerp closes
        // a fraction of the remaining gap on the transform, so it slows near each point.
        if (type == FollowType.MoveTowards)
            rb.MovePosition(Vector3.MoveTowards(transform.position, _currentPoint.Current.position, Time.deltaTime * speed));
        else if (type == FollowType.Lerp)
            transform.position = Vector3.Lerp(transform.position, _currentPoint.Current.position, Time.deltaTime * speed);

        var distanceSquared = (transform.position - _currentPoint.Current.position).sqrMagnitude;
        if (distanceSquared < MaxDistanceToGoal * MaxDistanceToGoal)
            _currentPoint.MoveNext();
    }
}
