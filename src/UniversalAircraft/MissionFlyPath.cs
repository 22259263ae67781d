using System.Collections.Generic;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Mission following an ordered list of waypoint transforms, copied into its own list.
    /// </summary>
    public class MissionFlyPath : IMission
    {
        public MissionType Type => MissionType.FlyPath;
        public List<Transform> Waypoints = new List<Transform>();

        public MissionFlyPath(List<Transform> waypoints)
        {
            Waypoints.Clear();
            Waypoints.AddRange(waypoints);
        }

        /// <summary>
        /// Creates a new <see cref="GameObject"/> containing the given waypoints as child objects
        /// </summary>
        public static (GameObject container, List<Transform> waypoints) CreatePathLoop(List<Vector3> points, string pathName)
        {
            var container = new GameObject(pathName);
            container.transform.position = points[0];
            var list = new List<Transform>();
            for (int i = 0;  i < points.Count; i++)
            {
                var waypoint = new GameObject(string.Format("{0}{1}", pathName, i));
                waypoint.transform.position = points[i];
                waypoint.transform.SetParent(container.transform);
                list.Add(waypoint.transform);
            }
            return (container, list);
        }

        /// <summary>
        /// Given the center of an orbit and a radius, will create a <see cref="CreatePathLoop(List{Vector3}, string)"/> list <br />
        /// A game object containing the points and the list of transforms to pass into this <br />
        /// MissionFlyPath constructor
        /// </summary>
        public static (GameObject container, List<Transform> waypoints) CreateOrbitPath(Vector3 orbitCenter, float radius, string pathName)
        {
            var points = new List<Vector3>();
            points.Add(orbitCenter + new Vector3( .5f * radius, 0, .5f * radius));
            points.Add(orbitCenter + new Vector3( .5f * radius, 0, -.5f * radius));
            points.Add(orbitCenter + new Vector3(-.5f * radius, 0, -.5f * radius));
            points.Add(orbitCenter + new Vector3(-.5f * radius, 0, .5f * radius));
            return CreatePathLoop(points, pathName);
        }
    }
}
