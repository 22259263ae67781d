/*
 * Places the blue and red sides of a quick dogfight around a centre point. The instance methods
 * arrange two anchor transforms: the situation sets which way each anchor faces, the separation
 * puts them on opposite sides along the forward axis, and the altitude sets their world height.
 * The static methods compute comparable spawns as matrices from a given position and rotation
 * without touching any transform.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Game2.InstantAction
{
    public class QuickMissionPlaneSpawns : MonoBehaviour
    {
        public DogfightSituation Situation { get; private set; }
        public Transform BlueAnchor;
        public Transform RedAnchor;
        public float SeparationMeters { get; private set; } = 1000f;
        
        public void SetSituationForBlue(DogfightSituation situation)
        {
            Situation = situation;
            // Paired with SetDogfightSeparation, which puts blue on the back side and red on the
            // front. Neutral makes the two face each other, Advantage points both forward so blue
            // trails red, and Disadvantage points both backward so red trails blue. Any other
            // value leaves the anchors as they were.
            switch (situation)
            {
                case DogfightSituation.Neutral:
                    BlueAnchor.forward = transform.forward;
                    RedAnchor.forward = -transform.forward;
                    break;
                case DogfightSituation.Advantage:
                    BlueAnchor.forward = transform.forward;
                    RedAnchor.forward = transform.forward;
                    break;
                case DogfightSituation.Disadvantage:
                    BlueAnchor.forward = -transform.forward;
                    RedAnchor.forward = -transform.forward;
                    break;
            }
        }
        
        public void SetDogfightSeparation(float meters)
        {
            SeparationMeters = meters;
            BlueAnchor.transform.localPosition = -Vector3.forward * meters / 2;
            RedAnchor.transform.localPosition = Vector3.forward * meters / 2;
        }

        public void SetDogfightAltitude(float meters)
        {
            // Writes the world height directly, with no terrain check, unlike the static
            // GetDogfightAnchor.
            SetTransformAltitude(BlueAnchor, meters);
            SetTransformAltitude(RedAnchor, meters);
        }

        public static (Matrix4x4 BlueMatrix, Matrix4x4 RedMatrix) GetBothDogfightAnchors(Vector3 position, Quaternion rotation,
            DogfightSituation situation, float altitudeMeters, float separationMeters)
        {
            return (GetDogfightAnchor(position, rotation, true, situation, altitudeMeters, separationMeters),
                GetDogfightAnchor(position, rotation, false, situation, altitudeMeters, separationMeters));
        }

        public static Matrix4x4 GetDogfightAnchor(Vector3 position, Quaternion rotation, bool isBlueForces,
            DogfightSituation situation, float altitudeMeters, float separationMeters)
        {
            float terrainHeightAtPosition = TerrainTools.GetHeightAboveTerrainAtPosition(position);
            // Keep the spawn altitude at least 300m above the terrain height.
            position.y = Mathf.Max(altitudeMeters, terrainHeightAtPosition + 300f);
            Matrix4x4 centerPointTransform = Matrix4x4.TRS(position, rotation, Vector3.one);
            Vector3 localForward = isBlueForces ? Vector3.forward : Vector3.back; 
            // Blue sits half the separation ahead of the centre in the rotated frame and red half
            // behind: with an identity rotation at the origin and 1000 m, blue is at z = 500 and
            // red at z = -500.
            Vector3 spawnPoint = centerPointTransform.MultiplyPoint(localForward * separationMeters / 2f);
            // Stays identity only if the situation matches none of the three cases below.
            Quaternion spawnRotation = Quaternion.identity;
            if (situation == DogfightSituation.Neutral)
            {
                // Both teams face each other.
                spawnRotation = Quaternion.LookRotation(position - spawnPoint, Vector3.up);
            }
            else if (situation == DogfightSituation.Advantage)
            {
                // Player is the attacker.
                spawnRotation = isBlueForces
                    ? Quaternion.LookRotation(position - spawnPoint, Vector3.up)
                    : Quaternion.LookRotation(spawnPoint - position, Vector3.up);
            }
            else if (situation == DogfightSituation.Disadvantage)
            {
                // Player is the defender.
                spawnRotation = isBlueForces
                    ? Quaternion.LookRotation(spawnPoint - position, Vector3.up)
                    : Quaternion.LookRotation(position - spawnPoint, Vector3.up);
            }
            
            return Matrix4x4.TRS(spawnPoint, spawnRotation, Vector3.one);
        }
        
        private void SetTransformAltitude(Transform transform, float meters)
        {
            Vector3 position = transform.position;
            position.y = meters;
            transform.position = position;
        }
    }
}
