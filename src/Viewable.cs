/*
 * Publishes per-physics-step motion data (velocity, acceleration, speed, orientation and view
 * position) for an object that cameras can look at. It also keeps static per-type registries used
 * to cycle between viewable objects. Objects with a Rigidbody read its velocity directly; others
 * derive velocity from how far the transform moved since the last recorded position. Awake caches
 * components and builds the type-to-list map, and OnEnable and OnDisable add or remove the
 * instance from its type's list. FixedUpdate refreshes the motion data and calls UpdatePosition to
 * move the flyby focus and cache positions.
 */
using System.Collections.Generic;
using UnityEngine;
using Falcon.Targeting;
using Falcon.UniversalAircraft;

namespace Falcon
{
    public class Viewable : MonoBehaviour, IAutoReferenceAssignable
    {
        /// <summary>
        /// Taken from the aircraft's smoothed pitch G when a Rigidbody object has a UniAircraft;
        /// otherwise it stays 1.
        /// </summary>
        public float G { get; private set; } = 1f;

        public float MinimumDistance = 15f;

        public Transform Transform { get; private set; } = null;
        public Rigidbody Rigidbody { get; private set; } = null;
        public Target Target { get; private set; } = null;

        // NOTE: doesn't actually work on transforms whose local scale axes are not local rotation axes - don't use on ships!
        public Vector3 Forward { get; private set; } = Vector3.zero;
        public Vector3 Up { get; private set; } = Vector3.zero;
        /// <summary>
        /// The backing field changes only in Awake and UpdatePosition, so it is not refreshed while
        /// a non-Rigidbody object moves too slowly to trigger that call.
        /// </summary>
        public Vector3 Position { get { return position; } }

        /// <summary>
        /// Falls back to this object's own transform when no focus was found in Awake or set
        /// through SetFlybyFocus.
        /// </summary>
        public Transform FlybyFocus
        {
            get
            {
                if (!hasFlybyFocus) { return transform; }
                else { return flybyFocus; }
            }
        }

        public Vector3 FlybyFocusPosition { get; private set; } = Vector3.zero;

        public Vector3 Velocity { get; private set; } = Vector3.zero;
        public Vector3 VelocityNormalized { get; private set; } = Vector3.zero;
        public float Speed { get; private set; } = 0f;
        /// <summary>
        /// Finite difference per physics step: a velocity going from 10 to 12 units/s over a 0.02 s
        /// step gives 100 units/s².
        /// </summary>
        public Vector3 Acceleration{ get; private set; } = Vector3.zero;
        // NOTE: for fixed wings, LocalVelocity.z is forward longitudinal velocity
        public Vector3 LocalVelocity{ get; private set; } = Vector3.zero;
        public Vector3 LocalAcceleration { get; private set; } = Vector3.zero;
        public Vector3 AngularVelocity { get; private set; } = Vector3.zero;

        public Transform ViewTarget
        {
            get
            {
                if (!hasViewTransform) { return transform; }
                else { return viewTarget; }
            }
        }

        public ViewType ViewType { get { return viewType; } }

        private Vector3 position = Vector3.zero;

        private Vector3 flybyStartPosition = Vector3.zero;

        private Vector3 lastPosition = Vector3.zero;
        private Vector3 lastVelocity = Vector3.zero;

        [SerializeField] private ViewType viewType = default;

        [SerializeField] private Transform viewTarget = null;
        [SerializeField] private Transform flybyFocus = null;
        [SerializeField] private List<Transform> hardpointCameras = new List<Transform>();

        private UniAircraft uniAircraft = null;

        private bool hasRigidbody = false;
        /// <summary>
        /// Set only in Awake, so a viewTarget assigned later, for example by AutoAssignReferences,
        /// is ignored by this instance.
        /// </summary>
        private bool hasViewTransform = false;
        private bool hasFlybyFocus = false;

        public bool HasHardpointCameras
        {
            get
            {
                return hardpointCameras.Count > 0;
            }
        }

        public List<Transform> HardpointCameras
        {
            get
            {
                return hardpointCameras;
            }
        }

        private void Awake()
        {   // Initialize components
            
            Transform = transform;
            Rigidbody = GetComponent<Rigidbody>();
            hasRigidbody = (Rigidbody != null);
            hasViewTransform = (viewTarget != null);
            
            Target = GetComponent<Target>();

            hasFlybyFocus = (flybyFocus != null);
            if (hasFlybyFocus)
            {
                flybyStartPosition = flybyFocus.localPosition;
            }

            

            // Initialize positions
            position = transform.position;
            lastPosition = position;
            uniAircraft = GetComponent<UniAircraft>();

            // Determine view list
            viewTypeToList = new Dictionary<ViewType, List<Viewable>>()
            {
                { ViewType.Aircraft , Aircraft },
                { ViewType.Munition , Munitions },
                { ViewType.Vehicle  , Vehicles },
                { ViewType.Ship     , Ships },
                { ViewType.Structure, Structures },
            };

            
        }

        private void FixedUpdate()
        {   // Perform updates if we have a rigidbody
            if (hasRigidbody)
            {   // Do velocity and acceleration calculations, then append what we need to the current ones
                Velocity   = Rigidbody.velocity;
                VelocityNormalized = Velocity.normalized;
                // Uses the velocity stored on the previous step, which starts at zero, so the
                // first Acceleration is the velocity divided by the step.
                Acceleration   = (Rigidbody.velocity - lastVelocity) / Time.fixedDeltaTime;
                lastVelocity   = Velocity;
                Speed          = Velocity.magnitude;
                Transform transform = base.transform;
                LocalVelocity       = transform.InverseTransformDirection(Velocity);
                LocalAcceleration   = transform.InverseTransformDirection(Acceleration);
                // Rigidbody angular velocity is in radians per second; this converts it to degrees
                // per second.
                AngularVelocity     = Rigidbody.angularVelocity * Mathf.Rad2Deg;

                // Do other miscellaneous updates
                UpdatePosition(transform.position);
                if (uniAircraft != null)
                {
                    G = uniAircraft.FlightStats.PitchGSmooth;
                }
            }
            else// if it doesn't, we have to figure things out on our own
            {
                Vector3 ownPosition = transform.position;
                // Velocity is estimated from movement since the last recorded position: 0.5 units
                // over a 0.02 s step gives 25 units/s.
                Vector3 displacement = ownPosition - lastPosition;
                Vector3 velocity = displacement / Time.fixedDeltaTime;
                G = 1f;

                // Below 0.1 units/s (0.01 squared) nothing is updated and lastPosition is kept.
                // Slow movement therefore accumulates over several steps until it crosses the
                // threshold, and Velocity, Speed and Acceleration keep their previous values
                // meanwhile.
                if (velocity.sqrMagnitude > 0.01f)
                {   // Update based on displacement
                    VelocityNormalized = velocity.normalized;
                    lastPosition       = ownPosition;
                    Acceleration       = (velocity - Velocity) / Time.fixedDeltaTime;
                    Velocity           = velocity;
                    Speed              = velocity.magnitude;
                    // A stricter threshold of about 0.32 units/s (0.1 squared) gates the position,
                    // flyby and orientation refresh.
                    if (velocity.sqrMagnitude > 0.1)
                    {
                        UpdatePosition(ownPosition);
                    }
                }
            }
        }

        private void OnEnable()
        {
            // Awake runs before the first OnEnable, so viewTypeToList exists here; viewType must
            // be one of the five mapped types, or the dictionary lookup throws.
            viewTypeToList[viewType].Add(this);
        }

        private void OnDisable()
        {
            viewTypeToList[viewType].Remove(this);
        }

        /// <summary>
        /// The new focus's current local position becomes the offset it returns to at full speed in
        /// UpdatePosition.
        /// </summary>
        public void SetFlybyFocus(Transform focusTransform)
        {   // Ignore null input
            if (focusTransform == null)
            {
                return;
            }

            // Update flyby focus
            flybyFocus = focusTransform;
            flybyStartPosition = flybyFocus.localPosition;
            hasFlybyFocus = true;

            
        }

        private void UpdatePosition(Vector3 ownPosition)
        {
            if (hasFlybyFocus)
            {   // Move focus position along a line based on speed
                // At speeds up to 30 the focus sits at its parent's origin, and at 60 or more it
                // is back at its start offset; a speed of 45 gives lerp 0.5, placing it halfway.
                float lerp = Mathf.InverseLerp(30f, 60f, Speed);
                flybyFocus.localPosition = Vector3.Lerp(Vector3.zero, flybyStartPosition, lerp);
            }

            // Uses the view target's position when one was found in Awake, otherwise the position
            // passed in.
            position = (hasViewTransform) ? viewTarget.position : ownPosition;
            FlybyFocusPosition = (hasFlybyFocus) ? flybyFocus.position : position;
            Forward = transform.forward;
            Up      = transform.up;
        }

        #region static accessors
        private static List<Viewable> Aircraft  = new List<Viewable>();
        private static List<Viewable> Munitions = new List<Viewable>();
        private static List<Viewable> Vehicles  = new List<Viewable>();
        private static List<Viewable> Ships     = new List<Viewable>();
        private static List<Viewable> Structures = new List<Viewable>();
        /// <summary>
        /// Static, yet rebuilt by every Awake; each new dictionary points at the same static lists,
        /// so existing registrations are kept. It stays null until the first Viewable awakens, and
        /// the static accessors need it set.
        /// </summary>
        private static Dictionary<ViewType, List<Viewable>> viewTypeToList = null;


        /// <summary>
        /// Gets the previous available Viewable, with wraparound.
        /// </summary>
        public static Viewable GetPreviousAvailableOfType(ViewType type, Viewable currentlyViewed)
        {
            Viewable result = null;

            // Error checking
            List<Viewable> list = viewTypeToList[type];
            if (list.Count > 0)
            {   // Set to the first element in the list
                result = list[0];

                // Try and replace it with a better one
                if (currentlyViewed != null)
                {
                    // Searches from the end of the list; if currentlyViewed is absent, the result
                    // stays list[0]. With [A, B, C], B gives A and A wraps to C.
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        if (list[i] == currentlyViewed)
                        {
                            if (i == 0)
                            {
                                result = list[list.Count - 1];
                                break;
                            }
                            result = list[i - 1];
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the first available Viewable of the given type.
        /// </summary>
        public static Viewable GetFirstAvailableOfType(ViewType type)
        {
            Viewable result = null;
            // Checks for the key first, so an unmapped type yields null.
            if (viewTypeToList.ContainsKey(type) && viewTypeToList[type].Count > 0)
            {
                result = viewTypeToList[type][0];
            }

            return result;
        }

        /// <summary>
        /// Gets the next available Viewable, with wraparound.
        /// </summary>
        public static Viewable GetNextAvailableOfType(ViewType type, Viewable currentlyViewed)
        {
            Viewable result = null;

            // Error checking
            List<Viewable> list = viewTypeToList[type];
            if (list.Count > 0)
            {   // Set to the first element in the list
                result = list[0];

                // Try and replace it with a better one
                if (currentlyViewed != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i] == currentlyViewed)
                        {
                            // The modulo wraps the last element to the first: with three entries,
                            // index 2 gives (2 + 1) % 3 = 0.
                            result = list[(i + 1) % list.Count];
                            break;
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region interface implementations
        public void AutoAssignReferences()
        {
            // Matches names exactly, including this object's own transform; if several share a
            // name, the last one visited is kept. Awake reads these fields to set hasViewTransform
            // and hasFlybyFocus.
            Transform[] transforms = GetComponentsInChildren<Transform>();
            foreach (Transform xform in transforms)
            {   // Find and assign the view target
                if (xform.name == "ViewTarget")
                {
                    viewTarget = xform;
                    AutoAssign.Log(gameObject, viewTarget.name, "ViewTarget");
                }
                if (xform.name == "FlybyFocus")
                {
                    flybyFocus = xform;
                    AutoAssign.Log(gameObject, flybyFocus.name, "FlybyFocus");
                }
            }
            AutoAssign.SetDirty(this);
        }
        #endregion
    }
}
