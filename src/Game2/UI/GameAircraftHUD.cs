/*
 * Draws a cockpit HUD for the player aircraft, using text on a canvas plus vector symbols drawn
 * with Shapes. Update refreshes the text readouts, warning blinks and seeker audio, and hides the
 * canvas outside the cockpit camera. LateUpdate moves the HUD object in front of the cockpit or
 * camera and turns world points (nose, flight path, gun and bomb impact, radar lead) into anchored
 * canvas positions with visibility flags. DrawAircraftHUD runs from the render pipeline's
 * beginCameraRendering event, registered in OnEnable, and draws the symbols from those positions
 * and flags. The static workingPath list is shared by every polyline.
 */
using System.Collections.Generic;
using Falcon.Game2.Cameras;
using Falcon.Game2.Settings;
using Falcon.UniversalAircraft;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Weapons;
using FMODUnity;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Falcon.Constants;

namespace Falcon.Game2.UI {
    public class GameAircraftHUD : MonoBehaviour {
        [Header("Cameras")]
        [SerializeField]
        Camera DrawCamera = null;
        [Header("Main")]
        [SerializeField]
        Canvas RootCanvas = null;
        [SerializeField]
        RectTransform WaterlineRoot = null;
        [Header("Flight Path Marker")]
        [SerializeField]
        RectTransform FpmRoot = null;
        [SerializeField]
        Color BaseColor = Color.green;
        /// <summary>
        /// Distance ahead, in world units, used to project the nose, flight path, cockpit boresight
        /// and camera anchor points.
        /// </summary>
        [SerializeField]
        float ForwardOffset = 800;
        /// <summary>
        /// Overwritten every Update from the HUD style setting, before the camera mode check, so an
        /// inspector value does not persist.
        /// </summary>
        public bool CenteredOnAircraft = true;
        [Header("Gun Cross")]
        [SerializeField]
        RectTransform GunCrossRoot = null;
        /// <summary>
        /// When true, the gun cross is a ring of SmallGunCrossRadius instead of eight tick marks.
        /// </summary>
        public bool UseSmallGunCross = false;
        [Header("Waterline")]
        public bool ShowWaterline = true;
        [SerializeField]
        float WaterlineSize = 10f;
        /// <summary>
        /// Fraction of FpmSize giving the flight path marker ring radius, e.g. .5 × 10 = 5.
        /// </summary>
        [SerializeField]
        float FpmRing = .5f;
        [SerializeField]
        float FpmSize = 10f;
        [Header("Bomb Cross")]
        [SerializeField]
        RectTransform BombCrossRoot = null;
        [Header("Altitude")]
        [SerializeField]
        RectTransform AltitudeBox = null;
        [SerializeField]
        TextMeshProUGUI AltitudeText = null;
        [SerializeField]
        TextMeshProUGUI NozzleText = null;
        [SerializeField]
        TextMeshProUGUI RadarAlitudeText = null;
        [Header("Speed")]
        [SerializeField]
        RectTransform SpeedBox = null;
        [SerializeField]
        TextMeshProUGUI SpeedText = null;
        [SerializeField]
        TextMeshProUGUI ThrottleText = null;
        [SerializeField]
        TextMeshProUGUI GText = null;
        [SerializeField]
        TextMeshProUGUI MachText = null;
        [Header("Weapons")]
        [SerializeField]
        TextMeshProUGUI WeaponText = null;
        [SerializeField]
        TextMeshProUGUI LockText = null;
        [SerializeField]
        TextMeshProUGUI GunText = null;
        [SerializeField]
        float GunCrossCenterSize = 1;
        [SerializeField]
        float GunCrossRadius = 30;
        [SerializeField]
        float SmallGunCrossRadius = 7;
        [Header("Heading")]
        [SerializeField]
        RectTransform HeadingBox = null;
        [SerializeField]
        TextMeshProUGUI HeadingText = null;
        [Header("Infrared Missile HUD")]
        [SerializeField]
        RectTransform IRMissileCircle = null;
        [SerializeField]
        float IRMissileRadius = 50f;
        [SerializeField]
        StudioEventEmitter IRSeekerAudio = null;
        [Header("Radar Missile HUD")]
        [SerializeField]
        RectTransform RadarMissileCircle = null;
        [SerializeField]
        RectTransform RadarMissileLeadCircle = null;
        [SerializeField]
        float RadarMissileRadius = 100f;
        [SerializeField]
        float RadarMissileLeadRadius = 7;
        /// <summary>
        /// True when the radar lead point was pulled back to the edge of the radar boresight ring
        /// in LateUpdate.
        /// </summary>
        bool isRadarMissileLeadClamped = false;
        [Header("Bomb HUD")]
        [SerializeField]
        float BombRingRadius = 15;
        /// <summary>
        /// Set only when the selected launcher holds a loaded unguided store; it gates the bomb
        /// cross because isBombCrossVisible keeps its last value otherwise.
        /// </summary>
        bool isBombSelected = false;
        /// <summary>
        /// Half extent of the X drawn near the flight path marker when the bomb prediction reports
        /// no hit.
        /// </summary>
        [SerializeField]
        float BadBombSolutionSize = 25;
        /// <summary>
        /// First element of the launcher's impact prediction; false makes the draw pass add the X.
        /// </summary>
        bool didBombHitSomething;
        [Header("Control Surfaces")]
        [SerializeField]
        TextMeshProUGUI BrakeText = null;
        [SerializeField]
        TextMeshProUGUI FlapsText = null;
        [SerializeField]
        TextMeshProUGUI GearText = null;
        [Header("Messages")]
        [SerializeField]
        TextMeshProUGUI RearmText = null;
        [SerializeField]
        TextMeshProUGUI FuelLowText = null;
        /// <summary>
        /// These flags are written by LateUpdate from WorldToAnchored, false when the point is
        /// behind the camera, and read by DrawAircraftHUD.
        /// </summary>
        bool isGunCrossVisible;
        bool isBombCrossVisible;
        bool isWaterlineVisible;
        bool isFPMVisible;
        bool isIRMissileCircleVisible;
        bool isRadarMissileCircleVisible;
        bool IsPlayerValid => UniAircraft.Player != null;
        bool IsPlayerInvalid => !IsPlayerValid;
        UniAircraft PlayerAircraft => UniAircraft.Player;
        /// <summary>
        /// Static so the static WorldToAnchored can use it; every projection goes through this
        /// camera.
        /// </summary>
        static Camera ActiveCamera => FlightGame.Instance.Cameras.ActiveCamera;
        /// <summary>
        /// Null when there is no player; both draw checks test it before use.
        /// </summary>
        Munition ActiveWeapon => PlayerAircraft == null ? null : PlayerAircraft.FireControl.GetActiveWeapon();
        Launcher ActiveLauncher => PlayerAircraft == null ? null : PlayerAircraft.FireControl.GetSelectedLauncher();
        FalconCameraController.CameraMode CameraMode => FlightGame.Instance.Cameras.Mode;

        /// <summary>
        /// Paired with the unsubscribe in OnDisable so the draw callback stops when the component
        /// is disabled.
        /// </summary>
        void OnEnable() {
            RenderPipelineManager.beginCameraRendering += DrawAircraftHUD;
        }

        void OnDisable() {
            RenderPipelineManager.beginCameraRendering -= DrawAircraftHUD;
            //Stop IR Seeker if still playing
            IRSeekerAudio.Stop();
        }

        void Update() {
            // Colours are reapplied every frame so a change to BaseColor shows at once.
            AltitudeText.color = BaseColor;
            RadarAlitudeText.color = BaseColor;
            SpeedText.color = BaseColor;
            MachText.color = BaseColor;
            WeaponText.color = BaseColor;
            ThrottleText.color = BaseColor;
            GText.color = BaseColor;
            NozzleText.color = BaseColor;
            RearmText.color = BaseColor;
            FuelLowText.color = BaseColor;

            // The Fixed HUD style anchors the HUD to the cockpit; any other style follows the
            // camera in LateUpdate.
            CenteredOnAircraft = GameSettings.Gameplay.HudStyle == HudStyle.Fixed;
            float scale = GameSettings.Gameplay.HudScale;
            // Only x and y are scaled; the draw pass multiplies ring radii by the same setting.
            RootCanvas.transform.localScale = new Vector3(scale, scale, 1f);

            // Outside the cockpit camera the canvas is hidden and no readouts are updated; the
            // enabled check avoids setting the flag again each frame.
            if (CameraMode != FalconCameraController.CameraMode.Cockpit) {
                if (RootCanvas.enabled)
                    RootCanvas.enabled = false;

                return;
            }

            // Without a player the canvas keeps its current enabled state and the readouts keep
            // their last text.
            if (IsPlayerInvalid)
                return;

            if (!RootCanvas.enabled)
                RootCanvas.enabled = true;

            // Floors to 10 ft, e.g. 12347 ft → 1234 → 12340; the "00" format pads small values to
            // two digits.
            float altitudeNearest10FeetMsl = Mathf.FloorToInt(PlayerAircraft.FlightStats.AltitudeFeet / 10f) * 10f;
            AltitudeText.text = altitudeNearest10FeetMsl.ToString("00");

            // The spawn offset is converted from meters to feet and added to AGL before flooring
            // to 5 ft and clamping at zero, e.g. 123 ft with zero offset reads 120.
            float sealevelOffset = PlayerAircraft.Data.SpawnOffset * Units.MetersToFeet;
            float altitudeNearest5FeetAgl = Mathf.FloorToInt((PlayerAircraft.FlightStats.AltitudeFeetAGL + sealevelOffset) / 5f) * 5f;
            altitudeNearest5FeetAgl = Mathf.Max(0, altitudeNearest5FeetAgl);
            // The 500 ft cutoff tests the raw AGL, not the offset-adjusted value shown.
            RadarAlitudeText.text = PlayerAircraft.FlightStats.AltitudeFeetAGL < 500f ? $"R {altitudeNearest5FeetAgl,3:00.}" : "";

            SpeedText.text = PlayerAircraft.FlightStats.IndicatedAirspeedKnots.ToString("0.");

            // Floors the yaw angle and pads to three digits, e.g. 7.9° reads 007.
            int headingIndication = Mathf.FloorToInt(PlayerAircraft.FlightStats.EulerAngles.y);
            HeadingText.text = headingIndication.ToString("000");

            NozzleText.text = $"NOZ {Mathf.RoundToInt(PlayerAircraft.GetNozzleAngle()),3:0}";

            // Throttle is multiplied by 100 and rounded, e.g. 0.734 shows THR  73 with right
            // alignment to width three.
            ThrottleText.text = $"THR {Mathf.RoundToInt(PlayerAircraft.FlightControls.Throttle * 100),3}";

            GText.text = $"{PlayerAircraft.FlightStats.PitchGSmooth:0.0}G";

            MachText.text = $"{PlayerAircraft.FlightStats.Mach:0.00}M";

            // The rearm prompt shows only when landed at an airfield, slower than 10 and with
            // throttle under 5%; its text depends on whether rearming is allowed.
            RearmText.enabled = FlightGame.Instance.GetIsLandedAtAirfield() && PlayerAircraft.FlightStats.Speed < 10 && PlayerAircraft.FlightControls.Throttle < .05f;
            if (RearmText.enabled)
                RearmText.text = FlightGame.Instance.GetIsRearmAllowed() ? "[Cycle Weapon to Rearm]" : "[Stop to Rearm]";

            // Below 20% fuel the warning blinks: sin(t·15) exceeds .5 for a third of each cycle of
            // about 0.42 s.
            FuelLowText.enabled = PlayerAircraft.Fuel.GetNormalizedFuel() < .2f ? Mathf.Sin(Time.time * 15f) > .5f : false;

            //--Weapons--

            if (PlayerAircraft.FireControl.HasWeapons)
                WeaponText.text = $"{PlayerAircraft.FireControl.GetSelectedWeaponName()} {PlayerAircraft.FireControl.GetSelectedWeaponCount()}";
            else
                WeaponText.text = "";

            if (PlayerAircraft.FireControl.HasGun)
                GunText.text = $"GUN {PlayerAircraft.FireControl.Gun.AmmoCount:000}";
            else
                GunText.text = "";

            // The lock cue blinks at rate 20 only while the next weapon of the selected launcher
            // reports a trackable target.
            bool isValidTarget = ActiveLauncher != null && ActiveLauncher.PeekNextWeapon().GetIsTargetTrackable();
            LockText.enabled = isValidTarget ? Mathf.Sin(Time.time * 20f) > .5f : false;

            // The IR seeker tone runs while an infrared launcher has rounds loaded; Play is
            // guarded so the sound does not restart each frame.
            if (ActiveLauncher != null && ActiveLauncher.LoadedWeaponCount > 0 && ActiveLauncher.GetSignatureType() == GuidanceType.Infrared) {
                if (!IRSeekerAudio.IsPlaying())
                    IRSeekerAudio.Play();

                // The FMOD "Lock" parameter switches the tone between searching (0) and locked
                // (1).
                IRSeekerAudio.SetParameter("Lock", isValidTarget ? 1 : 0);
            } else {
                if(IRSeekerAudio.IsPlaying())
                    IRSeekerAudio.Stop();
            }

            // Gear text blinks while the gear moves, stays lit when lowered and is hidden when
            // raised.
            if (PlayerAircraft.LandingGear.IsGearMoving)
                GearText.enabled = Mathf.Sin(Time.time * 15f) > .5f;
            else {
                if (PlayerAircraft.LandingGear.IsGearLowered)
                    GearText.enabled = true;
                else if (!PlayerAircraft.LandingGear.IsGearLowered)
                    GearText.enabled = false;
            }
           
            // Flaps text blinks while flaps are requested but still neutral, then follows the
            // actual flap state.
            if (PlayerAircraft.FlightControls.AreFlapsRequested && PlayerAircraft.Flaps.IsOnNeutralState)
                FlapsText.enabled = Mathf.Sin(Time.time * 15f) > .5f;
            else
                FlapsText.enabled = PlayerAircraft.Flaps.AreFlapsDown;

            BrakeText.enabled = PlayerAircraft.FlightControls.Brakes > .01f;
        }

        /// <summary>
        /// Runs after Update so the HUD is placed from this frame's aircraft pose before rendering.
        /// </summary>
        void LateUpdate() {
            if (IsPlayerInvalid)
                return;

            Matrix4x4 cockpitRotationMatrix = PlayerAircraft.GetFullCockpitMatrix();
            // A point ForwardOffset ahead along the full cockpit matrix, used as the boresight for
            // the HUD and the missile circles.
            Vector3 cockpitPosition = cockpitRotationMatrix.MultiplyPoint(Vector3.forward * ForwardOffset);

            // Fixed style sits in front of the cockpit; otherwise the HUD stays ForwardOffset
            // ahead of the active camera.
            if (CenteredOnAircraft) {
                transform.position = cockpitPosition;
                transform.rotation = PlayerAircraft.CockpitCameraLocation.rotation;
            } else {
                transform.position = ActiveCamera.transform.position + ActiveCamera.transform.forward * ForwardOffset;
                transform.rotation = ActiveCamera.transform.rotation;
            }

            // A point along the fuselage's forward axis, so the waterline marks where the nose
            // points.
            Vector3 planePosition = PlayerAircraft.transform.position + PlayerAircraft.transform.forward * ForwardOffset;

            //Waterline
            if (ShowWaterline)
                (WaterlineRoot.anchoredPosition, isWaterlineVisible) = WorldToAnchored(WaterlineRoot, planePosition);

            //IR Missile
            (IRMissileCircle.anchoredPosition, isIRMissileCircleVisible) = WorldToAnchored(IRMissileCircle, cockpitPosition);

            //Radar Missile
            if (ActiveLauncher != null && (ActiveLauncher.GetSignatureType() == GuidanceType.ActiveRadar || ActiveLauncher.GetSignatureType() == GuidanceType.SemiActiveRadar) && PlayerAircraft.Radar.IsLocked) {
                // Closing speed is taken as the own velocity projected on the line of sight plus
                // 250; the magnitude is unsigned. E.g. 5000 away with 250 projected gives t =
                // 5000/500 = 10 s, and the lead is the target position plus 10 s of target
                // velocity.
                float distToTarget = Vector3.Distance(PlayerAircraft.Radar.LockedTarget.Position, PlayerAircraft.transform.position);
                Vector3 relativeVelocity = Vector3.Project(PlayerAircraft.Rigidbody.velocity, PlayerAircraft.Radar.LockedTarget.Position - PlayerAircraft.transform.position);

                float timeToTarget = distToTarget / (relativeVelocity.magnitude + 250f);
                Vector3 leadPosition = PlayerAircraft.Radar.LockedTarget.Position + PlayerAircraft.Radar.LockedTarget.Velocity * timeToTarget;
                // The visibility flag is ignored here, so a lead point behind the camera gives the
                // zero vector.
                var pos = WorldToAnchored(RadarMissileLeadCircle, leadPosition).Item1;
                // The anchored offset is halved, then clamped so the lead circle stays inside the
                // radar boresight ring.
                pos /= 2;
                isRadarMissileLeadClamped = pos.magnitude > RadarMissileRadius;

                if (isRadarMissileLeadClamped)
                    pos = Vector2.ClampMagnitude(pos, RadarMissileRadius);

                RadarMissileLeadCircle.anchoredPosition = pos;
            } else {
                isRadarMissileLeadClamped = false;
                // Without a radar missile and lock, the lead circle returns to the ring center.
                RadarMissileLeadCircle.anchoredPosition = Vector3.zero;
            }

            (RadarMissileCircle.anchoredPosition, isRadarMissileCircleVisible) = WorldToAnchored(RadarMissileCircle, cockpitPosition);

            //FPM
            Vector3 fpmPosition;
            // On the ground the marker follows the nose instead of the velocity direction, which
            // at low speed can be near zero.
            if (PlayerAircraft.LandingGear.IsWeightOnWheels)
                fpmPosition = PlayerAircraft.transform.position + PlayerAircraft.transform.forward * ForwardOffset;
            else
                fpmPosition = PlayerAircraft.transform.position + PlayerAircraft.Rigidbody.velocity.normalized * ForwardOffset;

            (FpmRoot.anchoredPosition, isFPMVisible) = WorldToAnchored(FpmRoot, fpmPosition);

            //Gun Cross
            if (!PlayerAircraft.LandingGear.IsWeightOnWheels && PlayerAircraft.FireControl.HasGun) {
                // With an air target locked, the cross is placed at the gun boresight at target
                // range, offset by the target position minus the vector returned by
                // ComputeGunLead.
                if (PlayerAircraft.Radar.IsLocked && Target.IsAirTarget(PlayerAircraft.Radar.LockedTarget.TargetType)) {
                    //Show bullet lead
                    Target target = PlayerAircraft.Radar.LockedTarget;
                    Vector3 bulletVelocity = GunCalculator.ComputeGunLead(target.Position, target.Velocity, PlayerAircraft.FireControl.Gun.GetFirePoint().position, PlayerAircraft.Rigidbody.velocity, PlayerAircraft.FireControl.Gun.MuzzleVelocity);
                    Vector3 screenPosition = target.Position - bulletVelocity;

                    float distToTarget = Vector3.Distance(target.Position, PlayerAircraft.transform.position);
                    Transform firePoint = PlayerAircraft.FireControl.Gun.GetFirePoint();
                    Vector3 defaultPosition = firePoint.position + firePoint.forward * distToTarget;

                    defaultPosition += screenPosition;

                    (GunCrossRoot.anchoredPosition, isGunCrossVisible) = WorldToAnchored(GunCrossRoot, defaultPosition);
                } else {
                    // Without an air lock, the gun's predicted impact point with a .1 parameter is
                    // used; the first tuple element is ignored.
                    var (_, raycastHit) = PlayerAircraft.FireControl.Gun.GetPredictedImpactPoint(.1f, PlayerAircraft.Rigidbody.velocity);
                    (GunCrossRoot.anchoredPosition, isGunCrossVisible) = WorldToAnchored(GunCrossRoot, raycastHit.point);
                }
            } else
                isGunCrossVisible = false;

            //Bomb
            Launcher bombLauncher = PlayerAircraft.FireControl.GetSelectedLauncher();
            // Only unguided stores get a bomb cross; guided ones leave isBombSelected false.
            if (bombLauncher != null && bombLauncher.LoadedWeaponCount > 0 && !bombLauncher.PeekNextWeapon().StoreData.HasGuidance) {
                Munition bomb = bombLauncher.PeekNextWeapon();
                // Uses the rigidbody velocity at the bomb's position, which includes rotation,
                // with a 20 parameter; the cross is placed even when no hit is reported.
                var (canImpactGround, impactResult) = bombLauncher.GetPredictedImpactPoint(PlayerAircraft.Rigidbody.GetPointVelocity(bomb.transform.position), 20f);
                didBombHitSomething = canImpactGround;
                isBombSelected = true;
                (BombCrossRoot.anchoredPosition, isBombCrossVisible) = WorldToAnchored(BombCrossRoot, impactResult.point);
            } else {
                isBombSelected = false;
            }
        }

        /// <summary>
        /// Reused for every polyline and cleared before each use, so no list is allocated per
        /// frame; it is static and shared by all instances.
        /// </summary>
        static List<Vector2> workingPath= new List<Vector2>();

        /// <summary>
        /// Called for every camera that begins rendering; only DrawCamera in cockpit mode with a
        /// valid player gets the symbols.
        /// </summary>
        void DrawAircraftHUD(ScriptableRenderContext ctx, Camera cam) {
            if (cam != DrawCamera) return;

            if (IsPlayerInvalid)
                return;

            if (CameraMode != FalconCameraController.CameraMode.Cockpit)
                return;

            // Shapes drawn inside the using block are queued as one command for this camera after
            // rendering; states are reset first so earlier settings do not carry over.
            using (Draw.Command(cam, RenderPassEvent.AfterRendering)) {
                Draw.ResetAllDrawStates();
                Draw.BlendMode = ShapesBlendMode.Transparent;
                Draw.Color = BaseColor;
                // Depth testing is off so the symbols draw over scene geometry; thickness is 1
                // meter.
                Draw.ZTest = CompareFunction.Disabled;
                Draw.ScaleMode = Shapes.ScaleMode.Coordinate;
                Draw.Thickness = 1;
                Draw.ThicknessSpace = ThicknessSpace.Meters;

                //Boxes around speed altitude heading.
                DrawBoxAroundRect(SpeedBox, BaseColor);
                DrawBoxAroundRect(AltitudeBox, BaseColor);
                DrawBoxAroundRect(HeadingBox, BaseColor);

                //Waterline
                if (ShowWaterline && isWaterlineVisible) {
                    // Each symbol sets Draw.Matrix to its rect's local-to-world matrix, so its
                    // coordinates are in that rect's local units.
                    Draw.Matrix = WaterlineRoot.localToWorldMatrix;

                    workingPath.Clear();
                    // A W-shaped waterline from −1 to 1, scaled by WaterlineSize; with 10 it spans
                    // −10..10 and dips to −5.
                    workingPath.Add(new Vector2(-1f, 0f));
                    workingPath.Add(new Vector2(-.67f, 0f));
                    workingPath.Add(new Vector2(-.33f, -.5f));
                    workingPath.Add(new Vector2(0f, 0f));
                    workingPath.Add(new Vector2(.33f, -.5f));
                    workingPath.Add(new Vector2(.67f, 0f));
                    workingPath.Add(new Vector2(1f, 0f));

                    DrawLinePathOpen(workingPath, BaseColor, WaterlineSize);
                }

                //FPM
                if (isFPMVisible) {
                    Draw.Matrix = FpmRoot.localToWorldMatrix;
                    // With defaults the ring radius is 5; the side wings run from ±10 to the ring,
                    // and the top line from (1 − .25)·10 = 7.5 down to 5.
                    float ringRadius = FpmRing * FpmSize;
                    Draw.Ring(Vector3.zero, ringRadius, BaseColor);
                    Draw.Line(new Vector2(-1f, 0f) * FpmSize, new Vector2(-ringRadius, 0f));
                    Draw.Line(new Vector2(1f, 0f) * FpmSize, new Vector2(ringRadius, 0f));
                    Draw.Line(new Vector2(0f, 1f - FpmRing / 2) * FpmSize, new Vector2(0f, ringRadius));

                    workingPath.Clear();
                }

                //Gun Cross
                if (isGunCrossVisible) {
                    Draw.Matrix = GunCrossRoot.localToWorldMatrix;

                    Draw.Disc(Vector3.zero, GunCrossCenterSize, BaseColor);

                    if (UseSmallGunCross) {
                        Draw.Ring(Vector3.zero, SmallGunCrossRadius, BaseColor);
                    } else {
                        // Eight ticks every 45°, from 80% to 100% of the radius; sin gives x, so
                        // the first tick points up, e.g. from 24 to 30 with radius 30.
                        for (int i = 0; i < 8; i++) {
                            float angle = i * 45f * Mathf.Deg2Rad;
                            Draw.Line(
                                new Vector3(Mathf.Sin(angle) * GunCrossRadius * .8f, Mathf.Cos(angle) * GunCrossRadius * .8f),
                                new Vector3(Mathf.Sin(angle) * GunCrossRadius, Mathf.Cos(angle) * GunCrossRadius)
                            );
                        }
                    }
                }

                //Bomb Cross.
                if (isBombCrossVisible && isBombSelected) {
                    Draw.Matrix = BombCrossRoot.localToWorldMatrix;

                    // The bomb cross reuses the gun cross center dot size inside a ring of
                    // BombRingRadius.
                    Draw.Disc(Vector3.zero, GunCrossCenterSize, BaseColor);
                    Draw.Ring(Vector3.zero, BombRingRadius, BaseColor);

                    //Draw a line backwards from the ring center to the FPM
                    Vector3 cachedFpmPos = Vector3.Lerp(FpmRoot.position, BombCrossRoot.position, .15f);

                    Matrix4x4 localToWorld = FpmRoot.transform.localToWorldMatrix;
                    localToWorld.SetColumn(3, new Vector4(cachedFpmPos.x, cachedFpmPos.y, cachedFpmPos.z, 1));

                    Draw.Matrix = localToWorld;
                    if (!didBombHitSomething) {
                        Draw.Line(new Vector3(-BadBombSolutionSize, -BadBombSolutionSize, 0f), new Vector3(BadBombSolutionSize, BadBombSolutionSize, 0f));
                        Draw.Line(new Vector3(-BadBombSolutionSize, BadBombSolutionSize, 0f), new Vector3(BadBombSolutionSize, -BadBombSolutionSize, 0f));
                    }
                    // Reset so the following line uses world coordinates.
                    Draw.ResetMatrix();

                    float dist = Vector3.Distance(FpmRoot.position, BombCrossRoot.position);
                    Vector3 dir = (FpmRoot.position - BombCrossRoot.position).normalized;

                    float scale = GameSettings.Gameplay.HudScale;
                    // Both ends are pulled in by the ring radii, scaled by HudScale like the
                    // canvas. E.g. distance 100, FPM ring 5 and scale 1 give a line from 15 to 95
                    // units out from the bomb cross.
                    Vector3 fpmPoint = BombCrossRoot.position + dir * (dist - (FpmRing * FpmSize * scale));
                    Vector3 bcPoint = BombCrossRoot.position + dir * BombRingRadius * scale;
                    Draw.Line(fpmPoint, bcPoint);
                }

                // The dash style is set once; dashes are switched on only around the dashed rings
                // and then off again.
                Draw.DashStyle = DashStyle.defaultDashStyleRing;

                //IR Missile Boresight
                if (isIRMissileCircleVisible && (ActiveWeapon != null && ActiveWeapon.SeekerSignature == GuidanceType.Infrared)) {                                     
                    Draw.Matrix = IRMissileCircle.localToWorldMatrix;
                    Draw.UseDashes = true;
                    Draw.Ring(Vector3.zero, IRMissileRadius, BaseColor);
                    Draw.UseDashes = false;
                }

                //Radar Missile Boresight
                if (isRadarMissileCircleVisible && (PlayerAircraft.FireControl.GetSelectedSignatureType() == GuidanceType.SemiActiveRadar || PlayerAircraft.FireControl.GetSelectedSignatureType() == GuidanceType.ActiveRadar)) {
                    Draw.Matrix = RadarMissileCircle.localToWorldMatrix;
                    Draw.Ring(Vector3.zero, RadarMissileRadius, BaseColor);

                    if (ActiveWeapon != null) {
                        //Draw weapon flight prediction
                        Draw.Matrix = RadarMissileLeadCircle.localToWorldMatrix;
                        Draw.UseDashes = true;
                        Draw.Ring(Vector3.zero, RadarMissileLeadRadius, BaseColor);
                        Draw.UseDashes = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the point in the local space of the rect's parent, which anchoredPosition is set
        /// against, plus true; a point behind the camera (screen z not positive) gives zero and
        /// false.
        /// </summary>
        internal static (Vector2, bool) WorldToAnchored(RectTransform rectTransform, Vector3 worldPosition) {
            var viewportPoint = ActiveCamera.WorldToScreenPoint(worldPosition);
            if (viewportPoint.z > 0f) {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent.GetComponent<RectTransform>(), viewportPoint, ActiveCamera, out Vector2 localPoint);
                return (localPoint, true);
            }

            return (Vector2.zero, false);
        }

        void DrawBoxAroundRect(RectTransform rt, Color color) {
            Draw.Matrix = rt.localToWorldMatrix;
            // Offsets the box by the pivot so it encloses the rect, e.g. width 100 with pivot x 0
            // gives −50, so the corners land at 0 and 100.
            Vector2 rectMinusPivot = new Vector2(rt.rect.width * rt.pivot.x - rt.rect.width * .5f, rt.rect.height * rt.pivot.y - rt.rect.height * .5f);

            workingPath.Clear();
            workingPath.Add(new Vector2(-rt.rect.width * .5f, rt.rect.height * .5f) - rectMinusPivot);
            workingPath.Add(new Vector2(rt.rect.width * .5f, rt.rect.height * .5f) - rectMinusPivot);
            workingPath.Add(new Vector2(rt.rect.width * .5f, -rt.rect.height * .5f) - rectMinusPivot);
            workingPath.Add(new Vector2(-rt.rect.width * .5f, -rt.rect.height * .5f) - rectMinusPivot);

            // Four corners drawn as a closed path give four sides at scale 1.
            DrawLinePathClosed(workingPath, color, 1f);
        }

        void DrawLinePathClosed(List<Vector2> path, Color color, float scale) {
            // j wraps to 0 on the last point, so n points give n segments including the closing
            // one.
            for (int i = 0, j = 1; i < path.Count; i++, j = (j + 1) % path.Count)
                Draw.Line(path[i] * scale, path[j] * scale, color);
        }

        void DrawLinePathOpen(List<Vector2> path, Color color, float scale) {
            // Stops one short, so n points give n − 1 segments, e.g. six for the waterline.
            for (int i = 0, j = 1; i < path.Count - 1; i++, j = (j + 1) % path.Count)
                Draw.Line(path[i] * scale, path[j] * scale, color);
        }
    }
}
