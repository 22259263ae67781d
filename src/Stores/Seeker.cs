/*
 * Steers a guided munition by returning a desired rotation, computed either by proportional
 * navigation or by plain pursuit, and records whether the target is still held. Flares add
 * saturation scaled by the guidance's resistance; once it reaches 1 the seeker follows that
 * countermeasure and treats it as stationary. When that countermeasure's object is destroyed,
 * Update drops both it and the target. Visibility combines range, field of view and, for real
 * targets, a signature-scaled effective range.
 */
using Falcon.Constants;
using Falcon.Targeting;
using Falcon.World;
using UnityEngine;

namespace Falcon.Stores
{
    public class Seeker
    {
        public Target Target { get; private set; }
        public bool HasTarget => Target != null;
        public Transform Transform { get; private set; }
        public GuidanceProperties GuidanceProperties;
        /// <summary>
        /// Starts true and is rewritten by each guidance run, or by Update after a spoof ends.
        /// </summary>
        public bool IsTracking { get; private set; } = true;
        public bool IsSpoofed { get; private set; }
        public float FlareSaturation { get; private set; }

        private ICountermeasure spoofTarget;
        public const float FlareSpoofMiles = 2f;
        /// <summary>
        /// 3704 m is 2 nautical miles, so both constants describe the same distance.
        /// </summary>
        public const float FlareSpoofMeters = 3704f;

        public Seeker(GuidanceProperties guidanceProperties, Transform munitionTransform)
        {
            GuidanceProperties = guidanceProperties;
            Transform = munitionTransform;
        }

        public void AssignTarget(Target target)
        {
            if (Target == target) return;
            Target = target;
        }
        
        public void AddFlareSaturation(ICountermeasure countermeasure, float saturation)
        {
            // Once spoofed, further flares are ignored. Example: saturation 0.5 with
            // CountermeasureResistance 0.5 adds 0.25 each time, so the fourth such flare reaches 1
            // and spoofs the seeker.
            if (IsSpoofed) return;
            FlareSaturation += saturation * GuidanceProperties.CountermeasureResistance;
            if (FlareSaturation >= 1f)
            {
                SetSpoofedBy(countermeasure);
            }
        }

        public void SetSpoofedBy(ICountermeasure countermeasure)
        {
            IsSpoofed = true;
            spoofTarget = countermeasure;
        }

        public void Update()
        {
            // Unity's null comparison is true once the countermeasure object is destroyed. The
            // seeker then loses its target entirely instead of returning to it.
            if (spoofTarget != null && spoofTarget.gameObject == null)
            {
                spoofTarget = null;
                IsSpoofed = false;
                Target = null;
                IsTracking = false;
            }
        }

        private (Vector3 positions, Vector3 velocity) GetTargetMovement()
        {
            Vector3 targetPos = IsSpoofed ? spoofTarget.gameObject.transform.position : Target.Position;
            // A spoofing countermeasure is given zero velocity, so navigation treats it as fixed
            // in place.
            Vector3 targetVel = IsSpoofed ? Vector3.zero : Target.Velocity;
            return (targetPos, targetVel);
        }

        public Quaternion RunProportionalGuidance(Vector3 ownVelocity)
        {
            if (!HasTarget)
            {
                IsTracking = false;
                return Transform.rotation;
            }
            
            Vector3 ownPos = Transform.position;
            Vector3 ownFwd = Transform.forward;
            (Vector3 targetPos, Vector3 targetVel) = GetTargetMovement();
            Vector3 direct = targetPos - ownPos;
            // This default keeps the current heading when the target is not visible.
            Vector3 pursuitDir = ownFwd;

            bool targetVisible = IsSpoofed ? GetIsCountermeasureVisibleToSeeker(spoofTarget) : GetIsTargetVisibleToSeeker(Target);
            if (targetVisible)
            {
                IsTracking = true;
                Vector3 proportionalNav = CalculateProportionalNavigation(ownPos, ownVelocity, targetPos, targetVel, GuidanceProperties.Proportionality);
                // The line of sight is scaled to length 10 and the navigation term is added, so
                // the lateral correction is weighed against a fixed-length base direction.
                pursuitDir = direct.normalized * 10f + proportionalNav;
                Debug.DrawRay(ownPos, proportionalNav, Color.red);
                Debug.DrawRay(ownPos, pursuitDir, Color.green);
                
                float halfFov = GuidanceProperties.SeekerFOV / 2f;
                // Clamps the heading to within 90% of the half FOV from the line of sight, so the
                // target stays in view. Example: a SeekerFOV of 60 allows at most 27 degrees off
                // the line of sight. LookRotation uses only the direction, so the kept length does
                // not matter.
                pursuitDir = Vector3.RotateTowards(direct, pursuitDir, halfFov * 0.9f * Mathf.Deg2Rad,0f);
                Debug.DrawRay(ownPos, pursuitDir, Color.blue);
            }
            else
            {
                IsTracking = false;
            }

            return Quaternion.LookRotation(pursuitDir, Transform.up);
        }

        public bool GetIsTargetWithinSeekerFOV()
        {
            if (Target == null) return false;
            Vector3 direct = Target.transform.position - Transform.position;
            // Command guidance always counts as within the field of view.
            float angle = GuidanceProperties.GuideType == GuidanceType.Command ? 0f : Vector3.Angle(direct, Transform.forward);
            if (GuidanceProperties.GuideType == GuidanceType.Command) return true;
            return angle < GuidanceProperties.SeekerFOV / 2f;
        }

        public bool GetIsTargetVisibleToSeeker()
        {
            if (Target == null) return false;
            return GetIsTargetVisibleToSeeker(Target);
        }

        /// <summary>
        /// Countermeasures are checked only for range and field of view, with no signature test.
        /// </summary>
        public bool GetIsCountermeasureVisibleToSeeker(ICountermeasure countermeasure)
        {
            if (countermeasure.gameObject == null) return false;
            
            Vector3 targetPos = countermeasure.gameObject.transform.position;
            float distance = Vector3.Distance(targetPos, Transform.position);
            if (distance > GuidanceProperties.MaxRange) return false;
            
            Vector3 direct = targetPos - Transform.position;
            float angle = GuidanceProperties.GuideType == GuidanceType.Command ? 0f : Vector3.Angle(direct, Transform.forward);
            bool isInFov = GuidanceProperties.GuideType == GuidanceType.Command || angle < GuidanceProperties.SeekerFOV / 2f;
            if (!isInFov) return false;
            
            return true;
        }

        public bool GetIsTargetVisibleToSeeker(Target target)
        {
            float distance = Vector3.Distance(target.Position, Transform.position);
            if (distance > GuidanceProperties.MaxRange) return false;
            
            Vector3 direct = target.transform.position - Transform.position;
            float angle = GuidanceProperties.GuideType == GuidanceType.Command ? 0f : Vector3.Angle(direct, Transform.forward);
            bool isInFov = GuidanceProperties.GuideType == GuidanceType.Command || angle < GuidanceProperties.SeekerFOV / 2f;
            if (!isInFov) return false;
            
            bool isInSeekerCone = true;
            if (!isInSeekerCone) return false;
            
            float signature = GetTargetSignature(target);
            // A non-positive signature counts as invisible and also prevents division by zero.
            // Example: a distance of 8000 with signature 2 gives a scale of 4000, which is visible
            // only if EffectiveRange is at least 4000.
            if (signature <= 0f) return false;
            float scale = distance / signature;
            return scale <= GuidanceProperties.EffectiveRange;
        }
        
        public float GetTargetSignature(Target target)
        {
            Vector3 direct = target.transform.position - Transform.position;
            // Aspect angle is 0 when the target faces the seeker head-on, as for the radar, and 180
            // when the seeker looks at its tail.
            float aspectAngle = Vector3.Angle(-target.transform.forward, direct);

            // Both radar types use the radar signature. Visual guidance ignores aspect, and other
            // guidance types count as 1.
            return GuidanceProperties.GuideType switch
            {
                GuidanceType.Infrared => target.Signature.GetInfrared(aspectAngle), 
                GuidanceType.ActiveRadar => target.Signature.GetRadar(aspectAngle),
                GuidanceType.SemiActiveRadar => target.Signature.GetRadar(aspectAngle),
                GuidanceType.Radiation => target.Signature.GetRadiation(aspectAngle),
                GuidanceType.Visual => target.Signature.GetVisual(),
                _ => 1f
            };
        }

        public Quaternion RunPursuitGuidance()
        {
            if (!HasTarget)
            {
                IsTracking = false;
                return Transform.rotation;
            }
            
            Vector3 targetPos = GetTargetMovement().positions;
            Vector3 direct =  targetPos - Transform.position;
            float delta = Vector3.Angle(Transform.forward, direct);
            float halfFov = GuidanceProperties.SeekerFOV / 2f;
            // Only the angle is checked here, not range or signature. The turn is limited to 90%
            // of the half FOV, so a target within that angle is pointed at directly, and one just
            // beyond it is approached part of the way.
            if (delta <= halfFov)
            {
                IsTracking = true;
                return Quaternion.LookRotation(Vector3.RotateTowards(Transform.forward, direct, halfFov * 0.9f * Mathf.Deg2Rad,0f), Transform.up);
            }
            else
            {
                IsTracking = false;
                return Transform.rotation;
            }
        }

        /// <summary>
        /// Calculates pursuit delta for proportional navigation. Based on vector algebra.
        /// Pursuit delta can be added to target direction, though seeker cone must be considered when calculating intercept.
        /// </summary>
        /// <param name="ownPos">Pursuer missile position</param>
        /// <param name="ownVel">Pursuer missile velocity</param>
        /// <param name="targetPos">Target position</param>
        /// <param name="targetVel">Target velocity</param>
        /// <param name="n">Proportionality constant</param>
        public static Vector3 CalculateProportionalNavigation(Vector3 ownPos, Vector3 ownVel, Vector3 targetPos, Vector3 targetVel, float n)
        {
            Vector3 R = targetPos - ownPos; // Relative position vector
            Vector3 relativeVelocity = targetVel - ownVel; // Relative velocity vector
            
            // L is the line-of-sight angular rate in radians per second. If the two positions
            // coincide, the division gives non-finite values. Example: R (100,0,0) and relative
            // velocity (-50,10,0) give L (0,0,0.1); with n = 3 the result 3·(Vr × L) is (3,15,0),
            // steering toward the target's drift.
            Vector3 L = Vector3.Cross(R, relativeVelocity) / Vector3.Dot(R, R); // Line-of-sight rate vector
            return n * Vector3.Cross(relativeVelocity, L);
        }
    }
}
