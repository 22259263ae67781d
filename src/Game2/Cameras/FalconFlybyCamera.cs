/*
 * Cuts between randomly placed shots of a Viewable target. Each shot lasts a random cooldown. When
 * it runs out, FixedUpdate picks a new camera position and snaps aim and zoom. Between cuts the
 * camera drifts with its own velocity while easing rotation and FOV to keep the target framed.
 * Follow mode places the camera near the target with matching velocity, while static mode parks it
 * at rest around or ahead of the target, above terrain.
 */
using System.Runtime.CompilerServices;
using Falcon.Audio;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Falcon.Game2.Cameras
{
    public class FalconFlybyCamera : MonoBehaviour
    {
        public Viewable FollowTarget { get; private set; }
        /// <summary>
        /// Velocity is zero in static mode, so the camera holds still between cuts.
        /// </summary>
        public Vector3 Velocity { get; private set; } = Vector3.zero;
        public bool IsInStaticCameraMode { get; private set; }
        public bool IsFollowing => !IsInStaticCameraMode;

        [Header("References")]
        public FalconStudioListenerPro Listener;
        public Camera                 Camera;
        public CameraShake            Shake;

        [Header("Options")]

        public float MaxFieldOfView = 40;
        public float MinFieldOfView = 5;
        public float MaxCooldown = 7;
        public float MinCooldown = 5;

        /// <summary>
        /// This holds the seconds left in the current shot.
        /// </summary>
        private float cooldown = 5;

        private void Update()
        {
            Listener.Set3DAttributes(transform.position, Velocity, Camera.transform.forward, Camera.transform.up);
            // The minimum shake level is reapplied every frame.
            Shake.SetCameraMinShake(0.1f);
        }

        private void FixedUpdate()
        {
            if (FollowTarget == null)
            {
                return;
            }

            cooldown -= Time.fixedDeltaTime;
            if (cooldown <= 0)
            {
                // The cooldown is drawn before the reset because static placement uses it as the
                // shot length.
                cooldown = GetNewCooldown();
                ResetFlybyCameraToNewPosition();
                Camera.fieldOfView = GetFieldOfView(FollowTarget);
                LookAtTargetInstantly(FollowTarget);
                // Returning here means the cut frame applies no drift or smoothing.
                return;
            }

            // The camera drifts by its own velocity, which is zero in static mode.
            transform.position += Velocity * Time.fixedDeltaTime;
            float fieldOfView = GetFieldOfView(FollowTarget);
            Camera.fieldOfView = SmoothDamp.Move(Camera.fieldOfView, fieldOfView, 5, Time.fixedDeltaTime);
            transform.rotation = SmoothDamp.Rotate(
                transform.rotation,
                Quaternion.LookRotation(FollowTarget.FlybyFocusPosition - transform.position, Vector3.up),
                30,
                Time.fixedDeltaTime);
        }

        public void SetIsFollowing(bool isFollowing)
        {
            if (FollowTarget == null)
            {
                return;
            }

            // The mode is set before the reset, so placement uses the new mode.
            IsInStaticCameraMode = !isFollowing;
            cooldown = GetNewCooldown();
            ResetFlybyCameraToNewPosition();
            LookAtTargetInstantly(FollowTarget);
            Camera.fieldOfView = GetFieldOfView(FollowTarget);
        }

        public void SetFollowTarget(Viewable viewable)
        {
            FollowTarget = viewable;
            cooldown = GetNewCooldown();
            if (FollowTarget != null)
            {
                ResetFlybyCameraToNewPosition();
                LookAtTargetInstantly(FollowTarget);
                Camera.fieldOfView = GetFieldOfView(FollowTarget);
            }
        }

        private void ResetFlybyCameraToNewPosition()
        {
            if (IsInStaticCameraMode)
            {
                transform.position = GetNewFlybyStaticPosition(FollowTarget, cooldown);
                Velocity = Vector3.zero;
            }
            else
            {
                (Vector3 newPosition, Vector3 newVelocity) = GetNewFlybyFollowPositionVelocity(FollowTarget);
                transform.position = newPosition;
                Velocity = newVelocity;
            }
        }

        private float GetFieldOfView(Viewable target)
        {
            float focusDistance = Vector3.Distance(transform.position, target.Position);
            // Atan2 gives the half-angle that MinimumDistance subtends at the current range;
            // 114.59156 is 2 × 180/π, which doubles it and converts to degrees. For example,
            // MinimumDistance 10 at a range of 100 gives 0.0997 rad, about 11.4°, inside the
            // default 5–40 clamp.
            return Mathf.Clamp(Mathf.Atan2(target.MinimumDistance, focusDistance) * 114.59156f, MinFieldOfView, MaxFieldOfView);
        }
        
        private void LookAtTargetInstantly(Viewable target)
        {
            transform.rotation = Quaternion.LookRotation(target.FlybyFocusPosition - transform.position, Vector3.up);
        }
        
        private float GetNewCooldown()
        {
            return Random.Range(MinCooldown, MaxCooldown);
        }

        private static (Vector3 newPosition, Vector3 newVelocity) GetNewFlybyFollowPositionVelocity(Viewable target)
        {
            //Generate new velocity
            float speedFraction = Random.Range(1.0f, 1f);
            Vector3 velocity = target.Velocity * speedFraction;
            // Vertical speed is halved, so the camera climbs or dives less than the target.
            velocity.y *= .5f;

            //Create relative position offset
            Vector3 relativeOffset = new Vector3(
                Random.Range(-1f, 1f) * target.MinimumDistance * 8,
                Random.Range(0f, 15f) + target.MinimumDistance,
                Random.Range(0, target.MinimumDistance * 4));
            // In target-local space the offset is up to 8× MinimumDistance sideways,
            // MinimumDistance plus 0–15 up, and 0–4× forward. This step pushes x out of the
            // ±MinimumDistance band; an x of exactly 0 becomes -MinimumDistance.
            relativeOffset.x = relativeOffset.x > 0
                ? Mathf.Clamp(relativeOffset.x, target.MinimumDistance, float.MaxValue)
                : Mathf.Clamp(relativeOffset.x, float.MinValue, -target.MinimumDistance);

            // The local offset is turned into a world position using the target's current
            // transform.
            return (target.Transform.TransformPoint(relativeOffset), velocity);
        }

        private static Vector3 GetNewFlybyStaticPosition(Viewable target, float cameraShotLength)
        {
            Vector3 GetFastFlybyCameraPosition(Viewable c, float cameraShotSeconds)
            {
                // This aims at where the target will be halfway through the shot. For example, a 6
                // s shot at 200 units/s centres the placement 600 units along the path.
                float travelTime = cameraShotSeconds / 2;
                float distance = Random.Range(c.MinimumDistance * 3, c.MinimumDistance * 9);
                return c.Position + c.Velocity * travelTime + Random.onUnitSphere * distance;
            }

            Vector3 GetSlowFlybyCameraPosition(Viewable i)
            {
                float distance = Random.Range(i.MinimumDistance * 3, i.MinimumDistance * 5);
                Vector2 relPos = Random.insideUnitCircle.normalized;
                // After normalising, points with positive y get |x| raised to at least 0.75,
                // keeping those shots off to the side.
                if (relPos.y > 0)
                {
                    float dir = Mathf.Sign(relPos.x);
                    relPos.x = Mathf.Max(Mathf.Abs(relPos.x), .75f) * dir;
                }

                var cameraPosition = new Vector3(relPos.x * distance, Random.Range(-1f, 3f), relPos.y * distance);

                Vector3 groundVelocity = i.Velocity;
                groundVelocity.y = 0;
                // Three seconds of horizontal travel are added, so the target moves toward this
                // spot during the shot.
                return i.Position + cameraPosition + groundVelocity * 3;
            }

            // Targets below speed 50 use the ring placement; faster ones use the lead-point
            // placement.
            return GetTerrainClampedPosition(target.Speed < 50
                                                 ? GetSlowFlybyCameraPosition(target)
                                                 : GetFastFlybyCameraPosition(target, cameraShotLength));
        }

        private static Vector3 GetTerrainClampedPosition(Vector3 position)
        {
            float terrainHeight = TerrainTools.GetTerrainHeightAtPosition(position);
            // The result stays at least one unit above the terrain height.
            position.y = Mathf.Max(terrainHeight + 1, position.y);
            return position;
        }
    }
}
