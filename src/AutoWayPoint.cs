using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A patrol waypoint. connected holds the waypoints that this one links to.
/// </summary>
public class AutoWayPoint : MonoBehaviour
{
    public List<AutoWayPoint> connected = new List<AutoWayPoint>();

    public static AutoWayPoint FindClosest(Vector3 pos)
    {
        AutoWayPoint closest = null;
        float closestDistance = float.MaxValue;
        foreach (AutoWayPoint cur in FindObjectsOfType(typeof(AutoWayPoint)))
        {
            float distance = Vector3.Distance(cur.transform.position, pos);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = cur;
            }
        }
        return closest;
    }
}
