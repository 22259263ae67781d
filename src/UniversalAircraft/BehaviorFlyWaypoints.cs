/*
 * Keeps an ordered route of waypoint transforms and the index of the one being flown toward. The
 * route advances in order and can loop or end with a landing at a home base.
 */
using System.Collections.Generic;
using UnityEngine;
using Falcon.Game2.Arena2;

namespace Falcon.UniversalAircraft
{
    public class BehaviorFlyWaypoints : Behavior
    {
        public override BehaviorType Type => BehaviorType.FlyWaypoints;

        public List<Transform> Waypoints = new List<Transform>();
        public bool IsLooping = true;
        public TurnStrength TurnStrength;
        public bool LandAtLastWaypoint = false;
        public StrategicTarget2 LandAt;
        public int ActiveWaypointIndex;

        public BehaviorFlyWaypoints(List<Transform> waypoints, bool isLooping, TurnStrength turnStrength)
        {
            Waypoints.Clear();
            // The caller's list is copied, so later changes to it don't alter this route; the
            // index lookups below need at least one waypoint.
            Waypoints.AddRange(waypoints);
            ActiveWaypointIndex = 0;
            IsLooping = isLooping;
            TurnStrength = turnStrength;
        }

        public BehaviorFlyWaypoints(List<Transform> waypoints, StrategicTarget2 homeBase)
            : this(waypoints, false, TurnStrength.Lazy)
        {
            LandAt = homeBase;
            LandAtLastWaypoint = true;
        }

        public Vector3 GetActiveWaypointPosition()
        {
            return Waypoints[ActiveWaypointIndex].position;
        }

        public float GetDistanceToActiveWaypoint(Vector3 fromPosition)
        {
            return Vector3.Distance(Waypoints[ActiveWaypointIndex].position, fromPosition);
        }

        public bool IsWaypointReached(Vector3 ownPosition, float threshold = 2000)
        {
            // A waypoint counts as reached only when it is strictly closer than threshold, 2000 by
            // default.
            return Vector3.Distance(ownPosition, GetActiveWaypointPosition()) < threshold;
        }

        public void SelectNextWaypoint()
        {
            // Wraps to the start: with three waypoints, index 2 goes to 0.
            ActiveWaypointIndex = (ActiveWaypointIndex + 1) % Waypoints.Count;
        }

        public bool IsActiveWaypointTheLast()
        {
            // Never true on a looping route, since that route has no last waypoint.
            return !IsLooping && ActiveWaypointIndex == (Waypoints.Count - 1);
        }
    }
}
