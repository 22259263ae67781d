/*
 * Coordinates the FreeWheel components of one aircraft. Each frame it copies yaw, brakes and
 * frozen state from the owning aircraft to every wheel, and each physics step it sets
 * weight-on-wheels from whether any wheel touches ground. Gear commands pass through SetGearState,
 * which toggles gear-door renderers, starts each wheel's retraction and turns wheel physics off
 * while raised. Touchdown and take-off events fire in Update when the weight-on-wheels flag
 * changes. OwnShip is found in Start, so Update relies on Start having run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles
{
    /// <summary>
    /// Manages a faux gear mesh, and provides the API for toggling gear state. Contains a list of FreeWheels.
    /// </summary>
    public class LandingGear : MonoBehaviour
    {
        [Tooltip("Used by the landing gear and wheels for gear animation.")]
        [SerializeField]
        Animator aircraftAnimator;

        [Tooltip("Geometry that gets hidden when the gear are raised. E.g. gear doors.")]
        public List<Renderer> HideGeometry = new();

        [SerializeField]
        List<FreeWheel> wheels = new() { };

        public Falcon.UniversalAircraft.UniAircraft OwnShip { get; private set; }

        public bool IsWeightOnWheels { get; private set; } = false;

        [HeaderAttribute("Start state")]
        [SerializeField]
        bool gearLowered = true;

        float steerInput;
        float brakeInput;

        bool wasWeightOnWheelsLastFrame = false;
        #region Events
        // Called when the aircraft comes into ground contact
        public event Action OnTouchedDown;
        // Called when the aircraft is no longer on the ground
        public event Action OnTookOff;
        #endregion
        #region Properties
        /// <summary>
        /// Clamped to -1..1 and pushed to each wheel on every set, so the wheels receive the
        /// clamped value.
        /// </summary>
        public float SteerInput
        {
            get => steerInput;
            set
            {
                steerInput = Mathf.Clamp(value, -1f, 1f);
                foreach (var wheel in wheels)
                {
                    wheel.steerInput = steerInput;
                }
            }
        }

        public float BrakeInput
        {
            get => brakeInput;
            set
            {
                brakeInput = Mathf.Clamp01(value);
                foreach (var wheel in wheels)
                {
                    wheel.brakeInput = brakeInput;
                }
            }
        }

        public bool IsGearLowered
        {
            get => gearLowered;
            set => SetGearLowered(value);
        }

        /// <summary>
        /// True while any wheel's retraction is still easing toward its target.
        /// </summary>
        public bool IsGearMoving
        {
            get
            {
                foreach (var wheel in wheels)
                {
                    if (wheel.IsMoving) return true;
                }

                return false;
            }
        }

        public float AeroDrag = 0.5f;
        #endregion
        #region MonoBehaviour
        /// <summary>
        /// Applies the serialized start state. Weight on wheels is still false here, so the request
        /// is not refused, and a raised start retracts over retractTime rather than instantly.
        /// </summary>
        private void Awake()
        {
            SetGearLowered(gearLowered);
        }

        private void Start()
        {
            OwnShip = GetComponentInParent<UniversalAircraft.UniAircraft>();

            SetAnimator(aircraftAnimator);
        }
        private void Update()
        {
            // IsWeightOnWheels is set in FixedUpdate; comparing it with last frame's value turns a
            // flag change into one touchdown or take-off event.
            if (wasWeightOnWheelsLastFrame != IsWeightOnWheels)
            {
                if (IsWeightOnWheels)
                {
                    OnTouchedDown?.Invoke();
                }
                else
                {
                    OnTookOff?.Invoke();
                }
            }

            foreach (var wheel in wheels)
            {
                wheel.isFrozen = OwnShip.IsFrozen;
            }

            SteerInput = OwnShip.FlightControls.Yaw;
            bool parked = OwnShip.FlightStats.IsParked;
            // A parked aircraft brakes fully regardless of the brake control.
            BrakeInput = parked ? 1f : OwnShip.FlightControls.Brakes;

            wasWeightOnWheelsLastFrame = IsWeightOnWheels;
        }

        private void FixedUpdate()
        {
            // With the gear up, ground contact is ignored.
            if (IsGearLowered == false)
            {
                IsWeightOnWheels = false;
                return;
            }

            bool isOnGround = false;
            foreach (var wheel in wheels)
            {
                if (wheel.IsGrounded)
                {
                    isOnGround = true;
                    break;
                }
            }

            IsWeightOnWheels = isOnGround;
        }
        #endregion

        #region API

        public void SetAnimator(Animator animator)
        {
            aircraftAnimator = animator;
            if (aircraftAnimator != null)
            {
                foreach (var wheel in wheels)
                {
                    wheel.AircraftAnimator = aircraftAnimator;
                }
            }
        }

        public void AddWheel(FreeWheel wheel)
        {
            wheel.AircraftAnimator = aircraftAnimator;
            // Removes the wheel from the list when it reports being destroyed.
            wheel.OnWheelDestroyed += (destroyedWheel) =>
            {
                wheels.Remove(destroyedWheel);
            };
            wheels.Add(wheel);
        }

        public void ToggleGear() => SetGearLowered(!gearLowered);
        public void UnlockWheels()
        {
            foreach (var wheel in wheels)
            {
                wheel.parkingBrakeEnabled = false;
            }
        }
        public void LockWheels()
        {
            foreach (var wheel in wheels)
            {
                wheel.parkingBrakeEnabled = true;
            }
        }
        public void SetLocked(bool locked)
        {
            if (locked)
            {
                LockWheels();
            }
            else
            {
                UnlockWheels();
            }
        }
        public void SetGearLowered(bool lowered)
        {
            // Any change is refused while weight is on wheels, so the gear cannot be raised on the
            // ground; ForceGearLowered skips this check.
            if (IsWeightOnWheels) return;

            SetGearState(lowered, false);
        }
        public void ForceGearLowered(bool lowered)
        {
            SetGearState(lowered, true);
        }

        public float GetAverageGearState()
        {
            // Returns mean extension, which is 1 minus mean retraction: two wheels at 0 and 1 give
            // 0.5, and no wheels gives 0.
            if (wheels.Count == 0) return 0f;
            float sum = 0f;
            foreach (var wheel in wheels)
            {
                sum += wheel.RetractedState;
            }
            sum /= wheels.Count;
            return 1f - sum;
        }

        public void DestroyWheelByName(string wheelName)
        {
            FreeWheel detachedWheel = null;
            foreach (var wheel in wheels)
            {
                if (wheel.name != wheelName) continue;
                wheel.DestroyWheel();
                detachedWheel = wheel;
                // Stops right after the first match, because DestroyWheel's event can remove this
                // wheel from the list while the loop is running.
                break;
            }
            if (detachedWheel != null)
            {
                // Covers wheels that lack the AddWheel handler; if that handler already removed
                // the wheel, Remove finds nothing and changes nothing.
                wheels.Remove(detachedWheel);
            }
        }
        #endregion
        #region Private methods

        private void SetGearState(bool lowered, bool instant)
        {
            gearLowered = lowered;

            if (HideGeometry.Count > 0)
            {
                foreach (var render in HideGeometry)
                {
                    render.enabled = gearLowered;
                }
            }

            foreach (var wheel in wheels)
            {
                if (lowered)
                {
                    wheel.LowerGear(instant);
                }
                else
                {
                    wheel.RaiseGear(instant);
                }

                // physicsActive feeds FreeWheel.ShouldPhysicsUpdate, so raised wheels stop
                // producing forces at once, even when retraction is not instant.
                wheel.physicsActive = lowered;

            }
        }
        #endregion
    }
}
