/*
 * Turns Rewired action events and Unity mouse axes into flight and weapon commands for one player.
 * The callbacks registered in InitializeInput store raw stick values, flip switches, and set
 * throttle and nozzle rates. Update, called once per frame, then curves the stick, mixes in mouse
 * pitch, roll and yaw, clamps each axis to [-1, 1], and integrates the throttle and nozzle rates.
 * While either block flag is set, every handler returns early, and Update clears the firing flags
 * and rates before returning.
 */
using UnityEngine;

using Falcon.Controls;
using Falcon.Game2.Settings;
using Falcon.Utilities;
using Falcon.Game2.UI;

namespace Falcon.Game2
{
    public class PlayerInput
    {
        public bool IsActive { get; private set; }

        public Rewired.Player Player;

        public bool IsInputBlockedFromGame;
        public bool IsInputBlockedFromCamera;

        /// <summary>
        /// The mouse acts as a virtual stick only when the mouse control mode setting is Enabled.
        /// </summary>
        public bool UseMouseJoystick
        {
            get
            {
                return GameSettings.Controls.MouseControlMode == MouseControlMode.Enabled;
            }
        }
        /// <summary>
        /// Continuous mode has its own sensitivity setting, because Update accumulates the mouse
        /// delta scaled by sensitivity / 20 instead of using each frame's delta directly.
        /// </summary>
        public float VerticalSensitivity
        {
            get
            {
                switch (GameSettings.Controls.VerticalMode)
                {
                    case MouseVerticalMode.Continuous:
                        return GameSettings.Controls.VerticalSensitivityCont;
                    default:
                        return GameSettings.Controls.VerticalSensitivity;
                }
            }
        }
        public float HorizontalSensitivity
        {
            get
            {
                switch (GameSettings.Controls.HorizontalMode)
                {
                    case MouseHorizontalMode.Continuous:
                        return GameSettings.Controls.HorizontalSensitivityCont;
                    default:
                        return GameSettings.Controls.HorizontalSensitivity;
                }
            }
        }

        public bool IsAnyInputBlocked => IsInputBlockedFromGame || IsInputBlockedFromCamera;

        public WeaponInput WeaponInput = new WeaponInput();
        public FlightInput FlightInput;

        /// <summary>
        /// Holds the latest axis values from OnPitch, OnRoll and OnYaw. Update reads and curves
        /// them.
        /// </summary>
        private StickAndRudder rawAnalogStick;

        private RewiredInputActionList inputActionList = new RewiredInputActionList();

        private float mousePitch = 0f;
        private float smoothedMouseX = 0f;
        private float smoothedMouseY = 0f;
        /// <summary>
        /// In Momentary mode these hold this frame's scaled mouse delta. In Continuous mode they
        /// accumulate a virtual stick position clamped to [-1, 1].
        /// </summary>
        private float rawMouseX = 0f;
        private float rawMouseY = 0f;

        /// <summary>
        /// Set to +1, -1 or 0 by the throttle buttons and turned into a throttle change in Update.
        /// </summary>
        private float throttleDelta = 0f;
        private float relativeNozzleInput = 0f; // -1 for raising (towards vertical), 1 for lowering (towards horizontal)

        private const float UnlockHoldTime = 0.5f;
        private float lockPressTime;
        private bool isLockHeld;

        public System.Action OnGearToggled;

        /// <summary>
        /// Actions 3 and 4 each get two registrations. The changed event drives continuous throttle
        /// movement, and the double-press event drives the max or idle shortcut. Action 100 is
        /// registered for both press and release so that hold time can be measured.
        /// </summary>
        public void InitializeInput()
        {
            Player = Rewired.ReInput.players.GetPlayer(0);
            
            inputActionList.RegisterAxis(OnPitch, 0);
            inputActionList.RegisterAxis(OnRoll, 1);
            inputActionList.RegisterAxis(OnYaw, 2);
            inputActionList.RegisterButtonChanged(OnThrottleIncreased, 3);
            inputActionList.RegisterButtonChanged(OnThrottleDecreased, 4);
            inputActionList.RegisterButtonDoublePressed(OnThrottleMax, 3);
            inputActionList.RegisterButtonDoublePressed(OnThrottleZero, 4);
            inputActionList.RegisterButtonJustPressed(OnThrottleMax, 111);
            inputActionList.RegisterButtonJustPressed(OnThrottleZero, 110);
            inputActionList.RegisterButtonJustPressed(OnToggleAfterburner, 117);
            inputActionList.RegisterAxis(OnThrottleAxis, 5);
            inputActionList.RegisterButtonJustPressed(OnToggleEngine, 106);
            inputActionList.RegisterButtonJustPressed(OnToggleBrakes, 54);
            inputActionList.RegisterButtonChanged(OnApplyBrakes, 53);
            inputActionList.RegisterAxis(OnBrakesAxis, 52);
            
            inputActionList.RegisterAxis(OnNozzleAngleAbsolute, 11);
            inputActionList.RegisterButtonChanged(OnNozzleRaise, 9);
            inputActionList.RegisterButtonChanged(OnNozzleLower, 10);
            inputActionList.RegisterButtonJustPressed(OnToggleGear, 6);
            inputActionList.RegisterButtonJustPressed(OnToggleFlaps, 7);
            
            inputActionList.RegisterButtonChanged(OnFirePrimary, 58);
            
            inputActionList.RegisterButtonJustPressed(OnFireSecondary, 59);
            inputActionList.RegisterButtonJustPressed(OnSelectNextWeapon, 71);
            
            inputActionList.RegisterButtonJustPressed(OnLockFrontPressed, 100);
            inputActionList.RegisterButtonJustReleased(OnLockFrontReleased, 100);

            inputActionList.RegisterButtonJustPressed(OnUnlock, 101);

            inputActionList.RegisterButtonChanged(OnChaff, 107);
            inputActionList.RegisterButtonChanged(OnFlare, 108);
            inputActionList.RegisterButtonChanged(OnChaffFlare, 109);


            IsActive = true;
            FlightInput.Reset();
            WeaponInput.Reset();
        }

        /// <summary>
        /// Unregisters every callback. Fields such as rawAnalogStick keep their last values.
        /// </summary>
        public void ShutdownInput()
        {
            inputActionList.UnregisterAllActions();
            IsActive = false;
        }

        public void Reset()
        {
            FlightInput.Reset();
            WeaponInput.Reset();
        }

        public void Update(float deltaTime, bool isWeightOnWheels)
        {
            // While blocked, the handlers also return early, so button releases are not seen.
            // Clearing the firing flags and rates here keeps guns, countermeasures, throttle and
            // nozzle from staying engaged.
            if (IsAnyInputBlocked)
            {
                WeaponInput.IsFiring = false;
                WeaponInput.IsChaffFiring = false;
                WeaponInput.IsFlareFiring = false;
                relativeNozzleInput = 0f;
                throttleDelta = 0f;
                return;
            }

            float pitchInput = ApplyStickCurve(rawAnalogStick.Pitch, GameSettings.Controls.StickCurve);
            float yawInput = ApplyStickCurve(rawAnalogStick.Yaw, GameSettings.Controls.StickCurve);
            float rollInput = ApplyStickCurve(rawAnalogStick.Roll, GameSettings.Controls.StickCurve);

            // When mouse steering and the FlightGame camera's mouse look are both active, the
            // mouse is left to the camera. The null check allows for no FlightGame instance.
            bool disableMouseIfFreelooking = this.UseMouseJoystick && SingletonMonobehaviour<FlightGame>.Instance != null && SingletonMonobehaviour<FlightGame>.Instance.Cameras.IsMouseLookActive;

            // Stick values are written first. The mouse contributions are added on top and clamped
            // later.
            FlightInput.Pitch = pitchInput;
            FlightInput.Yaw = yawInput;
            FlightInput.Roll = rollInput;

            if (this.UseMouseJoystick && !disableMouseIfFreelooking)
            {
                // mousePitch is rebuilt from zero each frame in this branch.
                mousePitch = 0f;
                // Without InvertMouse, positive Mouse Y gives negative pitch input. InvertMouse
                // flips the sign.
                float mouseYMult = GameSettings.Controls.InvertMouse ? 1f : -1f;
                
                switch (GameSettings.Controls.VerticalMode)
                {
                    case MouseVerticalMode.Momentary:
                        rawMouseY = Input.GetAxis("Mouse Y") * this.VerticalSensitivity * mouseYMult;
                        // The third argument to SmoothDamp.Move is 50 while the mouse moves more
                        // than 0.05, and 5 otherwise. Smoothing here uses Time.deltaTime, not the
                        // deltaTime argument.
                        smoothedMouseY = Mathf.Abs(rawMouseY) > 0.05f ? SmoothDamp.Move(smoothedMouseY, rawMouseY, 50f, Time.deltaTime) : SmoothDamp.Move(smoothedMouseY, rawMouseY, 5f, Time.deltaTime);

                        mousePitch += smoothedMouseY;
                        break;
                    case MouseVerticalMode.Continuous:
                        // Deltas accumulate into a held position. With sensitivity 2 and a mouse
                        // delta of 1, each frame adds 0.1, so about 10 such frames reach the clamp
                        // at 1.
                        rawMouseY += Input.GetAxis("Mouse Y") * (this.VerticalSensitivity / 20f) * mouseYMult;
                        rawMouseY = Mathf.Clamp(rawMouseY, -1f, 1f);
                        break;
                }

                switch (GameSettings.Controls.HorizontalMode)
                {
                    case MouseHorizontalMode.Momentary:
                        rawMouseX = Input.GetAxis("Mouse X") * this.HorizontalSensitivity;
                        smoothedMouseX = Mathf.Abs(rawMouseX) > 0.05f ? SmoothDamp.Move(smoothedMouseX, rawMouseX, 50f, Time.deltaTime) : SmoothDamp.Move(smoothedMouseX, rawMouseX, 10f, Time.deltaTime);

                        if (GameSettings.Controls.HorizontalAxis == MouseHorizontalAxis.Roll)
                            FlightInput.Roll += smoothedMouseX;
                        else
                            FlightInput.Yaw += smoothedMouseX;
                        break;
                    case MouseHorizontalMode.Continuous:
                        rawMouseX += Input.GetAxis("Mouse X") * (this.HorizontalSensitivity / 20f);
                        rawMouseX = Mathf.Clamp(rawMouseX, -1f, 1f);
                        break;
                }

                // When both axes are Continuous, the curve is applied to the vector's length,
                // which keeps its direction. For example, (0.3, 0.4) has length 0.5; with curve 2
                // that becomes 0.25, giving (0.15, 0.2). A zero vector normalizes to zero, so no
                // mouse input adds nothing.
                if (GameSettings.Controls.VerticalMode == MouseVerticalMode.Continuous && GameSettings.Controls.HorizontalMode == MouseHorizontalMode.Continuous)
                {
                    // Apply the curve to both simultaneously.
                    Vector2 inputVector = new Vector2(rawMouseX, rawMouseY);
                    float inputMagnitude = inputVector.magnitude;
                    float newInputMagnitude = ApplyStickCurve(inputMagnitude, GameSettings.Controls.MouseCurve);
                    inputVector = inputVector.normalized * newInputMagnitude;

                    mousePitch += inputVector.y;

                    if (GameSettings.Controls.HorizontalAxis == MouseHorizontalAxis.Roll)
                        FlightInput.Roll += inputVector.x;
                    else
                        FlightInput.Yaw += inputVector.x;
                }
                else
                {
                    // Only one axis is Continuous here. That axis is curved, while the Momentary
                    // axis has already added its smoothed value without a curve.
                    if(GameSettings.Controls.VerticalMode == MouseVerticalMode.Continuous)
                    {
                        float curvedRawMouseY = ApplyStickCurve(rawMouseY, GameSettings.Controls.MouseCurve);
                        mousePitch += curvedRawMouseY;
                    }
                    else if(GameSettings.Controls.HorizontalMode == MouseHorizontalMode.Continuous)
                    {
                        float curvedRawMouseX = ApplyStickCurve(rawMouseX, GameSettings.Controls.MouseCurve);
                        if (GameSettings.Controls.HorizontalAxis == MouseHorizontalAxis.Roll)
                            FlightInput.Roll += curvedRawMouseX;
                        else
                            FlightInput.Yaw += curvedRawMouseX;
                    }
                }

                // On the ground, rawMouseX also steers yaw. In Momentary mode that is this frame's
                // delta; in Continuous mode it is the held position. With the Yaw axis selected,
                // this adds to the contribution above.
                if (isWeightOnWheels)
                {
                    FlightInput.Yaw += Mathf.Clamp(rawMouseX, -1f, 1f);
                }

            }
            else
            {
                // When the mouse joystick is off or free-look is active, mouse pitch drops to zero
                // unless MousePitchFreeLookHold keeps the last value.
                if (!GameSettings.Controls.MousePitchFreeLookHold)
                    mousePitch = 0f;
            }

            // Clamped after summing. For example, stick 0.8 plus mouse 0.5 gives 1.
            FlightInput.Pitch += mousePitch;
            FlightInput.Pitch = Mathf.Clamp(FlightInput.Pitch, -1, 1);
            FlightInput.Yaw = Mathf.Clamp(FlightInput.Yaw, -1, 1);
            FlightInput.Roll = Mathf.Clamp(FlightInput.Roll, -1, 1);

            // Throttle moves only with the engine on. With ThrottleSpeed 0.5 and deltaTime 0.02, a
            // held button changes it by 0.01 per frame, so a full sweep takes 2 s.
            if(FlightInput.IsEngineOn)
            {
                FlightInput.Throttle += throttleDelta * GameSettings.Controls.ThrottleSpeed * deltaTime;
                FlightInput.Throttle = Mathf.Clamp01(FlightInput.Throttle);
            }

            // At 0.5 per second, the nozzle takes 2 s to travel between 0 and 1.
            FlightInput.NozzleAnalog += relativeNozzleInput * 0.5f * deltaTime;
            FlightInput.NozzleAnalog = Mathf.Clamp01(FlightInput.NozzleAnalog);

            // OnUnlock is invoked on every frame while the lock button stays held past 0.5 s, not
            // just once.
            if(isLockHeld && Time.time - lockPressTime > UnlockHoldTime)
            {
                WeaponInput.OnUnlock?.Invoke();
            }
        }

        /// <summary>
        /// Maps 0 to 0 and ±1 to ±1. A curve above 1 softens small deflections: -0.5 with curve 2
        /// gives 0.25 × -1 = -0.25. A curve of 1 is linear.
        /// </summary>
        private float ApplyStickCurve(float input, float curve)
        {
            // Function y = x^CURVE, retaining the sign of the stick input
            return Mathf.Pow(Mathf.Abs(input), curve) * Mathf.Sign(input);
        }

        private void OnPitch(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;
            rawAnalogStick.Pitch = data.GetAxis();
        }

        private void OnRoll(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;
            rawAnalogStick.Roll = data.GetAxis();
        }

        private void OnYaw(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;
            rawAnalogStick.Yaw = data.GetAxis();
        }

        /// <summary>
        /// The absolute axis replaces the throttle value and is ignored while the window lacks
        /// focus. With the engine off, throttle is forced to 0.
        /// </summary>
        private void OnThrottleAxis(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked || !Application.isFocused) return;
            FlightInput.Throttle = FlightInput.IsEngineOn ? Mathf.Clamp01(data.GetAxis()) : 0f;
        }

        /// <summary>
        /// Runs on both press and release. With the engine off, any event starts the engine at zero
        /// throttle. With the engine on, pressing at throttle ≥ 0.999 engages the afterburner and
        /// releasing drops it, so the afterburner lasts only while the button is held at full
        /// throttle.
        /// </summary>
        private void OnThrottleIncreased(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            if (FlightInput.IsEngineOn)
            {
                throttleDelta = data.GetButton() ? 1f : 0f;


                if (data.GetButtonDown() && FlightInput.Throttle >= 0.999f)
                {
                    FlightInput.Throttle = 1f;
                    FlightInput.Afterburner = 1f;
                }
                else if (data.GetButtonUp() && FlightInput.Afterburner > 0.001f)
                {
                    FlightInput.Afterburner = 0f;
                }
            }
            else
            {
                FlightInput.Throttle = 0f;
                FlightInput.IsEngineOn = true;
            }
        }

        /// <summary>
        /// Any press or release clears the afterburner.
        /// </summary>
        private void OnThrottleDecreased(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            throttleDelta = data.GetButton() ? -1f : 0f;
            FlightInput.Afterburner = 0f;
        }

        /// <summary>
        /// Serves both the double-press of action 3 and the press of action 111. The double-press
        /// path applies only in the MaxOnly or Both shortcut modes; the dedicated button always
        /// sets full throttle.
        /// </summary>
        private void OnThrottleMax(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            if (data.GetButtonDoublePressDown())
            {
                if (GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.MaxOnly ||
                    GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.Both)
                {
                    FlightInput.Throttle = 1f;
                }
            }
            else
            {
                FlightInput.Throttle = 1f;
            }
        }

        /// <summary>
        /// Mirrors OnThrottleMax, with the IdleOnly or Both modes gating the double-press path.
        /// </summary>
        private void OnThrottleZero(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            if (data.GetButtonDoublePressDown())
            {
                if (GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.IdleOnly ||
                    GameSettings.Controls.ThrottleShortcutMode == ThrottleShortcutMode.Both)
                {
                    FlightInput.Throttle = 0f;
                }
            }
            else
            {
                FlightInput.Throttle = 0f;
            }
        }

        /// <summary>
        /// With the engine on, this toggles the afterburner and sets throttle to 1 either way.
        /// </summary>
        private void OnToggleAfterburner(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            if (FlightInput.IsEngineOn)
            {
                if (FlightInput.Afterburner > 0f)
                {
                    FlightInput.Throttle = 1f;
                    FlightInput.Afterburner = 0f;
                }
                else
                {
                    FlightInput.Throttle = 1f;
                    FlightInput.Afterburner = 1f;
                }
            }
            else
            {
                FlightInput.Afterburner = 0f;
            }
        }

        private void OnToggleGear(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            OnGearToggled?.Invoke();
        }

        /// <summary>
        /// Overwrites the nozzle position directly. Update then clamps it to [0, 1].
        /// </summary>
        private void OnNozzleAngleAbsolute(Rewired.InputActionEventData value)
        {
            if (IsAnyInputBlocked || !Application.isFocused) return;

            
            float newNozzleInput = value.GetAxis();
            FlightInput.NozzleAnalog = newNozzleInput;
        }

        /// <summary>
        /// Press sets a rate and release sets 0, and the last event wins. Releasing one nozzle
        /// button while the other is held stops the motion.
        /// </summary>
        private void OnNozzleRaise(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            relativeNozzleInput = data.GetButton() ? -1f : 0f;
        }

        private void OnNozzleLower(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            relativeNozzleInput = data.GetButton() ? 1f : 0f;
        }

        /// <summary>
        /// Switching off zeroes throttle and afterburner. Switching on leaves throttle at its
        /// current value.
        /// </summary>
        private void OnToggleEngine(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            FlightInput.IsEngineOn = !FlightInput.IsEngineOn;
            if (!FlightInput.IsEngineOn)
            {
                FlightInput.Throttle = 0f;
                FlightInput.Afterburner = 0f;
            }
        }

        private void OnToggleFlaps(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            FlightInput.AreFlapsRequested = !FlightInput.AreFlapsRequested;
        }

        private void OnApplyBrakes(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            FlightInput.Brakes = data.GetButton() ? 1f : 0f;
        }

        /// <summary>
        /// Uses a 0.5 threshold, so a partial axis brake of 0.4 toggles to full.
        /// </summary>
        private void OnToggleBrakes(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            FlightInput.Brakes = FlightInput.Brakes > 0.5f ? 0f : 1f;
        }

        private void OnBrakesAxis(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked || !Application.isFocused) return;

            FlightInput.Brakes = Mathf.Clamp01(data.GetAxis());
        }

        private void OnBrakesToggle(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            bool isOn = FlightInput.Brakes > 0.1f;
            FlightInput.Brakes = isOn ? 0f : 1f;
        }

        private void OnFirePrimary(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            WeaponInput.IsFiring = data.GetButton();
        }

        private void OnFireSecondary(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            WeaponInput.OnWeaponReleased?.Invoke();
        }

        private void OnSelectNextWeapon(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            WeaponInput.OnSelectNextWeapon?.Invoke();
        }

        /// <summary>
        /// The press time recorded here is read by Update and by the release handler.
        /// </summary>
        private void OnLockFrontPressed(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            isLockHeld = true;
            lockPressTime = Time.time;
        }

        /// <summary>
        /// Releasing within 0.5 s locks the front target. A longer hold skips the lock, because
        /// Update has already been invoking OnUnlock.
        /// </summary>
        private void OnLockFrontReleased(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            if(Time.time - lockPressTime < UnlockHoldTime)
                WeaponInput.OnLockFront?.Invoke();

            isLockHeld = false;
        }

        private void OnUnlock(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked) return;

            WeaponInput.OnUnlock?.Invoke();
        }

        /// <summary>
        /// A blocked event clears the flag instead of leaving it set.
        /// </summary>
        private void OnChaff(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked)
            {
                WeaponInput.IsChaffFiring = false;
                return;
            }

            bool isFiring = data.GetButton();
            WeaponInput.IsChaffFiring = isFiring;
        }

        private void OnFlare(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked)
            {
                WeaponInput.IsFlareFiring = false;
                return;
            }

            bool isFiring = data.GetButton();
            WeaponInput.IsFlareFiring = isFiring;
        }

        /// <summary>
        /// Sets both flags together. Releasing this button clears both, even while a separate chaff
        /// or flare button is held.
        /// </summary>
        private void OnChaffFlare(Rewired.InputActionEventData data)
        {
            if (IsAnyInputBlocked)
            {
                WeaponInput.IsChaffFiring = false;
                WeaponInput.IsFlareFiring = false;
                return;
            }

            bool isFiring = data.GetButton();
            WeaponInput.IsChaffFiring = isFiring;
            WeaponInput.IsFlareFiring = isFiring;
        }
    }
}
