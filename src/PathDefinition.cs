/*
 * Supplies FollowPath with an endless back-and-forth walk over the points array, and draws the
 * path as gizmo lines in the editor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PathDefinition : MonoBehaviour
{
    public Transform[] points;

    public IEnumerator<Transform> GetPathEnumerator()
    {
        if (points == null || points.Length < 1)
            yield break;

        var direction = 1;
        var index = 0;

        while (true)
        {
            // With four points the order is 0,1,2,3,2,1,0,1 and so on, with no end index repeated.
            // A single point is yielded forever, and a null or empty array ends at once.
            yield return points[index];

            if (points.Length == 1)
                continue;

            if (index <= 0)
                direction = 1;
            else if (index >= points.Length - 1)
                direction = -1;

            index += direction;
        }
    }

    public void OnDrawGizmos()
    {
        if (points == null || points.Length < 2)
            return;

        var validPoints = points.Where(t => t != null).ToList();
        if (validPoints.Count < 2)
            return;
        

        for (var i = 1; i < validPoints.Count; i++)
        {
            Gizmos.DrawLine(validPoints[i - 1].position, validPoints[i].position);
        }
        
    }
}
