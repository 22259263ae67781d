/*
 * Builds and draws the cockpit combat overlay. Each LateUpdate in cockpit camera mode rebuilds two
 * track lists from the player's radar contacts and threat-warning emitters, picks display ranges,
 * updates the mode and target text, and eases an infrared seeker marker toward its aim point.
 * DrawGameHud is hooked to the render pipeline's per-camera event and reads those lists. On the
 * HUD camera it draws target markers in world space at a constant on-screen size. On the
 * instrument camera it draws the circular warning display and the square B-scope in the local
 * space of their transforms. All draw helpers share one static point list, which each fills and
 * draws at once.
 */
namespace Falcon.Game2.UI
{
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Rendering;
    using Shapes;
    using UnityEngine.Rendering.Universal;
    using Falcon.UniversalAircraft;
    using Cinemachine;
    using Falcon.Constants;
    using Falcon.Game2.Cameras;
    using Falcon.Stores;
    using Falcon.Targeting;
    using Falcon.Utilities;
    using Falcon.World;

    public class GameScreenHUD : MonoBehaviour
    {
        UniAircraft Player => UniAircraft.Player;
        /// <summary>
        /// Dereferences Player, so it is read only after IsPlayerValid has passed; each read calls
        /// GetActiveWeapon again.
        /// </summary>
        Munition ActiveWeapon => Player.FireControl.GetActiveWeapon();

        bool IsPlayerValid => Player != null;

        FalconCameraController.CameraMode CameraMode => FlightGame.Instance.Cameras.Mode;

        /// <summary>
        /// DrawGameHud compares the camera being rendered against these two to decide what to draw
        /// into it.
        /// </summary>
        public Camera HUDCamera;
        public Camera GameInstrumentCamera;

        public GameObject GameHudRoot;

        [Header("Colors")]
        public Color BaseColor = Color.green;
        public Color EnemyRadarTrackColor = Color.white;
        public Color FriendlyRadarTrackColor = Color.blue;
        [Space]
        public Color RWRTrackingColor = Color.yellow;
        public Color RWRLockedColor = Color.red;

        /// <summary>
        /// Side length of the warning display and the B-scope in their drawing units. Half of each
        /// is the outer radius or half-width used by the draw code, and UpdateSize copies both into
        /// the roots' RectTransform sizes.
        /// </summary>
        public float RWRSize = 200f;
        public float RadarSize = 200f;

        [Header("RWR")]
        [SerializeField] Transform RWRRoot;
        [SerializeField] Transform RWRShapes;
        [SerializeField] TextMeshProUGUI RWRRangeText;

        [Header("Radar")]
        [SerializeField] Transform RadarRoot;
        [SerializeField] Transform RadarShapes;
        [SerializeField] TextMeshProUGUI ModeText;
        [SerializeField] TextMeshProUGUI RangeText;
        [SerializeField] TextMeshProUGUI TargetText;

        /// <summary>
        /// Rebuilt from scratch each LateUpdate in cockpit mode and read by DrawGameHud later in
        /// the same frame; in other camera modes they keep their last contents.
        /// </summary>
        public List<GameRadarTrack> RadarTracks = new List<GameRadarTrack>();
        public List<GameRadarTrack> RWRTracks = new List<GameRadarTrack>();

        /// <summary>
        /// Smoothed world position of the infrared seeker marker. Because it persists across
        /// frames, OnOriginShift moves it; track positions need no such step because they are
        /// rebuilt every frame.
        /// </summary>
        Vector3 seekerWorldPosition = Vector3.forward;

        /// <summary>
        /// Display range in nautical miles, used at start and whenever no enemy contact is present;
        /// it is also one of the auto-ranging steps.
        /// </summary>
        const int DefaultRange = 10;

        /// <summary>
        /// Both start at -1 so the first SetRadarRange or SetRWRRange call always differs and
        /// writes the label. Until Start runs, the meter properties below are negative.
        /// </summary>
        int radarRangeMiles = -1;
        int rwrRangeMiles = -1;

        /// <summary>
        /// Shared scratch list for every draw helper. Each caller clears it, fills it and draws it
        /// before the next helper runs, so two helpers must not interleave their use of it.
        /// </summary>
        static List<Vector2> workingPath = new();


        /// <summary>
        /// Meter form of the current display ranges, passed to the track placement calls and used
        /// to scale the range lines on the scope.
        /// </summary>
        public float RadarRangeMeters => radarRangeMiles * Units.NauticalMilesToMeters;
        public float RWRRangeMeters => rwrRangeMiles * Units.NauticalMilesToMeters;

        void Start()
        {
            SetRadarRange(DefaultRange);
            SetRWRRange(DefaultRange);
        }

        /// <summary>
        /// Subscribing here makes DrawGameHud run for every camera the pipeline renders, which is
        /// why it filters by camera. Removing the handlers in OnDisable stops the static events
        /// from calling a disabled HUD.
        /// </summary>
        void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += DrawGameHud;
            FloatingOrigin.OnOriginShiftFinished += OnOriginShift;
        }
        void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= DrawGameHud;
            FloatingOrigin.OnOriginShiftFinished -= OnOriginShift;
        }
        void LateUpdate()
        {
            // Skips all per-frame work outside play mode.
            if (!Application.isPlaying) return;

            // With no player, the mode label shows an error and the root is hidden. DrawGameHud
            // checks the same root's activeSelf, so nothing is drawn either.
            if (!IsPlayerValid)
            {
                ModeText.text = "ERR";

                if (GameHudRoot.activeSelf)
                    GameHudRoot.SetActive(false);

                return;
            }

            // Only cockpit mode is handled; other modes leave the root's active state and both
            // track lists as they were.
            switch (CameraMode)
            {
                case FalconCameraController.CameraMode.Cockpit:

                    if (!GameHudRoot.activeSelf)
                        GameHudRoot.SetActive(true);

                    // Positions and forward vectors are flattened onto the horizontal plane, so
                    // placement and range use ground distance and ignore altitude difference.
                    Vector3 playerPosition = Player.transform.position;
                    playerPosition.y = 0f;

                    Vector3 playerForward = Player.transform.forward;
                    playerForward.y = 0f;

                    float radarFOV = Player.Radar.Data.FieldOfView;

                    RadarTracks.Clear();

                    // Largest enemy distance in whole nautical miles. It stays 0 when no enemy is
                    // detected, which selects the default range below.
                    int maxRadarRange = 0;

                    foreach (Target t in Player.Radar.DetectedTargets)
                    {
                        if (t == null)
                            continue;

                        // A new track is built for each contact every frame, so no per-track state
                        // carries over between frames.
                        GameRadarTrack track = new GameRadarTrack(t);

                        Vector3 targetPosition = t.transform.position;
                        targetPosition.y = 0f;

                        Vector3 targetForward = t.transform.forward;
                        targetForward.y = 0f;

                        track.SetBScopePositionRelativeToPlayer(targetPosition, targetForward, playerPosition, playerForward, RadarRangeMeters, RadarSize, radarFOV);

                        track.WorldPosition = t.Position;
                        track.IsImportant = t.IsImportant;
                        // Friendly means the same coalition as the player's own target entry;
                        // locked is a reference comparison with the radar's locked target.
                        track.IsFriendly = t.Coalition == Player.Target.Coalition;
                        track.IsLocked = Player.Radar.LockedTarget == t;

                        RadarTracks.Add(track);

                        // Only enemies drive auto-ranging, and distances are rounded up. Enemies
                        // at 4.2 nm and 12.1 nm become 5 and 13, the maximum is 13, and
                        // GetAutoRangingMiles picks 20.
                        if (track.IsEnemy)
                            maxRadarRange = Mathf.Max(Mathf.CeilToInt(Vector3.Distance(playerPosition, targetPosition) * Units.MetersToNauticalMiles), maxRadarRange);

                    }

                    // Track positions above were placed with the range in effect before this
                    // update, so a range change shows in placement from the next frame.
                    if (maxRadarRange > 0)
                        SetRadarRange(GetAutoRangingMiles(maxRadarRange));
                    else
                        SetRadarRange(DefaultRange);

                    UpdateRadarStatus();

                    RWRTracks.Clear();

                    {
                        int maxRWRRange = 0;

                        // Each threat emitter becomes a track at its owning target's position;
                        // emitters with no owning target are skipped.
                        foreach (Radar rad in Player.ThreatWarning.Threats)
                        {
                            if (rad.OwnTarget == null)
                                continue;

                            GameRadarTrack track = new GameRadarTrack(rad.OwnTarget);

                            Vector3 targetPosition = rad.OwnTarget.Position;
                            targetPosition.y = 0f;


                            // Placement receives both yaw angles and half the RWR size as its
                            // radius. As on the radar, it uses the range from before this frame's
                            // auto-ranging.
                            track.SetPositionRelativeToPlayer(targetPosition, playerPosition, playerForward, Player.transform.eulerAngles.y, rad.OwnTarget.transform.eulerAngles.y, RWRRangeMeters, RWRSize / 2f);
                            track.WorldPosition = rad.OwnTarget.Position;
                            track.IsFriendly = rad.OwnTarget.Coalition == Player.Target.Coalition;
                            // Tracking and locked say whether this emitter detects or locks the
                            // player, not anything about the player's own radar; DrawGameRWR
                            // colours and fills icons from them.
                            track.IsTracking = rad.IsTargetDetected(Player.Target);
                            track.IsLocked = rad.IsTargetLocked(Player.Target);

                            RWRTracks.Add(track);

                            if (track.IsEnemy)
                                maxRWRRange = Mathf.Max(Mathf.CeilToInt(Vector3.Distance(playerPosition, targetPosition) * Units.MetersToNauticalMiles), maxRWRRange);
                        }

                        if (maxRWRRange > 0)
                            SetRWRRange(GetAutoRangingMiles(maxRWRRange));
                        else
                            SetRWRRange(DefaultRange);

                        // Stays at the world origin when the active weapon is not infrared. The
                        // marker is still moved toward it but is drawn only while an infrared
                        // weapon is active.
                        Vector3 targetPos = Vector3.zero;

                        if (ActiveWeapon != null && ActiveWeapon.SeekerSignature == GuidanceType.Infrared)
                        {
                            // When the seeker's target is inside its field of view, the marker
                            // aims at that target; otherwise it aims at a point 2500 m along the
                            // seeker's forward axis.
                            if (ActiveWeapon.Seeker.GetIsTargetWithinSeekerFOV())
                                targetPos = ActiveWeapon.Seeker.Target.transform.position;
                            else
                                targetPos = ActiveWeapon.Seeker.Transform.position + (ActiveWeapon.Seeker.Transform.forward * 2500f);

                        }

                        // Jitter grows with distance from the player. At 3000 m the amount is 30,
                        // and each axis gets Perlin noise minus 0.5 times that, roughly within ±15
                        // m. The different noise x inputs keep the three axes from moving
                        // together.
                        float seekerOffsetAmount = Vector3.Distance(targetPos, Player.transform.position) * 0.01f;

                        targetPos.x += (Mathf.PerlinNoise(0f, Time.time * 60f) - 0.5f) * seekerOffsetAmount;
                        targetPos.y += (Mathf.PerlinNoise(100f, Time.time * 60f) - 0.5f) * seekerOffsetAmount;
                        targetPos.z += (Mathf.PerlinNoise(200f, Time.time * 60f) - 0.5f) * seekerOffsetAmount;

                        // Eases the stored position toward the jittered point, so the marker lags
                        // and settles instead of jumping to a new point each frame.
                        seekerWorldPosition = SmoothDamp.Move(seekerWorldPosition, targetPos, 20f, Time.fixedDeltaTime);
                    }


                    break;
            }

        }

        /// <summary>
        /// Picks the smallest of 1, 3, 5, 10 or 20 nm that covers the distance, else 40: 2 gives 3,
        /// 7 gives 10 and 25 gives 40.
        /// </summary>
        int GetAutoRangingMiles(int distance)
        {
            if (distance <= 1) return 1;
            if (distance <= 3) return 3;
            if (distance <= 5) return 5;
            if (distance <= DefaultRange) return DefaultRange;
            if (distance <= 20) return 20;

            return 40;
        }

        /// <summary>
        /// Adds the shift to the only stored world position, so the marker stays on the same spot
        /// in the world after the origin moves.
        /// </summary>
        void OnOriginShift(Vector3 offset)
        {
            seekerWorldPosition += offset;
        }

        #region Radar

        /// <summary>
        /// Shows the locked target's name only while the radar reports a lock; otherwise both
        /// labels fall back to scan text.
        /// </summary>
        void UpdateRadarStatus()
        {
            if (Player.Radar.IsLocked)
            {
                ModeText.text = "RDR - LOCK";
                TargetText.text = $"{Player.Radar.LockedTarget.name}";
            }
            else
            {
                ModeText.text = "RDR - SCAN";
                TargetText.text = "No Target";

            }
        }

        /// <summary>
        /// Returns early on an unchanged value, so the label is rewritten only when the range
        /// changes even though this is called every frame.
        /// </summary>
        public void SetRadarRange(int nauticalMiles)
        {
            if (radarRangeMiles == nauticalMiles)
                return;

            radarRangeMiles = nauticalMiles;
            RangeText.text = radarRangeMiles.ToString();
        }

        public void SetRWRRange(int nauticalMiles)
        {
            if (rwrRangeMiles == nauticalMiles)
                return;

            rwrRangeMiles = nauticalMiles;
            RWRRangeText.text = rwrRangeMiles.ToString();
        }

        #endregion




        /// <summary>
        /// Makes the UI roots match RWRSize and RadarSize, so shapes drawn in those units line up
        /// with the RectTransforms; call it after changing either size.
        /// </summary>
        public void UpdateSize()
        {
            RWRRoot.GetComponent<RectTransform>().sizeDelta = Vector2.one * RWRSize;
            RadarRoot.GetComponent<RectTransform>().sizeDelta = Vector2.one * RadarSize;
        }
        /// <summary>
        /// Runs for every camera the pipeline renders. It draws only in cockpit mode with a valid
        /// player and an active root: world-space markers on the HUD camera and the two displays on
        /// the instrument camera. The helpers declared after its body are local functions that read
        /// this instance's fields.
        /// </summary>
        void DrawGameHud(ScriptableRenderContext context, Camera cam)
        {
            if (IsPlayerValid && GameHudRoot.activeSelf)
            {
                switch (CameraMode)
                {
                    case FalconCameraController.CameraMode.Cockpit:

                        if (cam == HUDCamera)
                        {
                            // Draw states are reset inside the command so settings from another
                            // pass don't carry over. Thickness is in pixels and depth testing is
                            // off, so markers stay visible through geometry.
                            using (Shapes.Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
                            {
                                Shapes.Draw.ResetAllDrawStates();

                                Shapes.Draw.Thickness = 2f;
                                Shapes.Draw.ThicknessSpace = ThicknessSpace.Pixels;
                                Shapes.Draw.BlendMode = ShapesBlendMode.Additive;
                                Shapes.Draw.ScaleMode = Shapes.ScaleMode.Coordinate;
                                Shapes.Draw.ZTest = CompareFunction.Disabled;

                                if (Player.Radar.LockedTarget != null)
                                {
                                    Target t = Player.Radar.LockedTarget;

                                    // An important enemy uses the enemy color, any other enemy the
                                    // base color, and a friendly target the friendly color.
                                    Color c = t.Coalition != Player.Target.Coalition ? t.IsImportant ? EnemyRadarTrackColor : BaseColor : FriendlyRadarTrackColor;

                                    // Air targets get a square box and everything else a hexagon,
                                    // both at 1.5 times the normal marker size.
                                    if (Target.IsAirTarget(t.TargetType))
                                    {
                                        DrawTargetBox(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetBox(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetBox(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetBox(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetBox(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                    }
                                    else
                                    {
                                        DrawTargetHex(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetHex(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetHex(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetHex(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                        DrawTargetHex(cam, Player.Radar.LockedTarget.Position, c, 1.5f);
                                    }


                                }

                                foreach (GameRadarTrack track in RadarTracks)
                                {
                                    // The locked target was already drawn above, so it is skipped
                                    // here.
                                    if (track.IsLocked)
                                        continue;

                                    if (track.TrackType == GameRadarTrackType.Aircraft)
                                    {
                                        // Aircraft contacts get a normal-size box darkened a
                                        // quarter of the way toward black.
                                        Color c = track.IsEnemy ? BaseColor : FriendlyRadarTrackColor;

                                        DrawTargetBox(cam, track.WorldPosition, Color.Lerp(c, Color.black, 0.25f), 1f);
                                        continue;
                                    }

                                    Color ct = track.IsEnemy ? track.IsImportant ? EnemyRadarTrackColor : BaseColor : FriendlyRadarTrackColor;

                                    // Important ground contacts are drawn full size and darkened
                                    // by a quarter; others are drawn at 0.75 size and darkened by
                                    // half.
                                    float ctMult = track.IsImportant ? 0.25f : 0.5f;
                                    float ctSize = track.IsImportant ? 1f : 0.75f;

                                    DrawTargetHex(cam, track.WorldPosition, Color.Lerp(ct, Color.black, ctMult), ctSize);

                                }

                                foreach (GameRadarTrack track in RWRTracks)
                                {
                                    if (track.IsLocked)
                                    {
                                        // The sine of time times 30 exceeds 0.5 for a third of
                                        // each cycle of about 0.21 s, so the outline flashes about
                                        // five times a second. With additive blending, the black
                                        // phase adds nothing and shows as blank.
                                        Color c = Mathf.Sin(Time.time * 30f) > 0.5f ? RWRLockedColor : Color.black;

                                        DrawOutlineBox(cam, track.WorldPosition, c, 1.5f);
                                    }
                                }

                                bool isAIM9 = false;

                                if (ActiveWeapon != null)
                                    isAIM9 = ActiveWeapon.SeekerSignature == GuidanceType.Infrared;

                                if (isAIM9)
                                {
                                    // The seeker marker is a diamond of size 1 at the smoothed
                                    // seeker position, facing the camera.
                                    float distance = Vector3.Distance(cam.transform.position, seekerWorldPosition);

                                    Shapes.Draw.Matrix = Matrix4x4.TRS(seekerWorldPosition, cam.transform.rotation, GetScreenScale(distance, 1f));

                                    workingPath.Clear();
                                    workingPath.Add(Vector2.up);
                                    workingPath.Add(Vector2.right);
                                    workingPath.Add(Vector2.down);
                                    workingPath.Add(Vector2.left);

                                    DrawLinePath(workingPath, BaseColor, 1.5f);
                                }
                            }

                        }

                        // The instrument camera draws the warning display first and then the
                        // radar, each in its own draw command and its own transform.
                        if (cam == GameInstrumentCamera)
                        {
                            Shapes.Draw.ResetAllDrawStates();

                            Shapes.Draw.ZTest = CompareFunction.Disabled;
                            Shapes.Draw.ThicknessSpace = ThicknessSpace.Pixels;
                            Shapes.Draw.ScaleMode = Shapes.ScaleMode.Coordinate;

                            Shapes.Draw.Color = BaseColor;
                            Shapes.Draw.BlendMode = ShapesBlendMode.Additive;

                            DrawGameRWR(cam);
                            DrawGameRadar(cam);
                        }


                        break;
                }
            }

            // Scale is distance times desired size over 100, so a marker keeps the same apparent
            // size at any range. At 2000 m with size 1.5, the unit shape is scaled by 30. The
            // callers' matrices also take the camera rotation so the shapes face the camera.
            Vector3 GetScreenScale(float distanceToCamera, float desiredSize)
            {
                const float referenceSize = 100f;

                float multi = referenceSize / desiredSize;

                return Vector3.one * distanceToCamera / multi;
            }
            // Draws four corner brackets instead of a full box. Each corner is a two-segment open
            // path whose arms run 0.3 inward from a corner of the unit square.
            void DrawOutlineBox(Camera cam, Vector3 targetPosition, Color color, float size)
            {
                if (!IsPlayerValid)
                    return;

                float distance = Vector3.Distance(cam.transform.position, targetPosition);

                Shapes.Draw.Matrix = Matrix4x4.TRS(targetPosition, cam.transform.rotation, GetScreenScale(distance, size));

                workingPath.Clear();
                workingPath.Add(new Vector2(-1f, 0.7f));
                workingPath.Add(new Vector2(-1f, 1f));
                workingPath.Add(new Vector2(-0.7f, 1f));

                DrawLinePathOpen(workingPath, color, 1f);

                workingPath.Clear();
                workingPath.Add(new Vector2(1f, 0.7f));
                workingPath.Add(new Vector2(1f, 1f));
                workingPath.Add(new Vector2(0.7f, 1f));

                DrawLinePathOpen(workingPath, color, 1f);

                workingPath.Clear();
                workingPath.Add(new Vector2(1f, -0.7f));
                workingPath.Add(new Vector2(1f, -1f));
                workingPath.Add(new Vector2(0.7f, -1f));

                DrawLinePathOpen(workingPath, color, 1f);

                workingPath.Clear();
                workingPath.Add(new Vector2(-1f, -0.7f));
                workingPath.Add(new Vector2(-1f, -1f));
                workingPath.Add(new Vector2(-0.7f, -1f));

                DrawLinePathOpen(workingPath, color, 1f);
            }
            // The six points lie at 60-degree steps on a unit circle, with 0.86 approximating the
            // sine of 60 degrees, giving a regular hexagon.
            void DrawTargetHex(Camera cam, Vector3 targetPosition, Color color, float size)
            {
                if (!IsPlayerValid)
                    return;

                float distance = Vector3.Distance(cam.transform.position, targetPosition);

                Shapes.Draw.Matrix = Matrix4x4.TRS(targetPosition, cam.transform.rotation, GetScreenScale(distance, size));

                workingPath.Clear();
                workingPath.Add(new Vector2(0.5f, 0.86f));
                workingPath.Add(new Vector2(1f, 0f));
                workingPath.Add(new Vector2(0.5f, -0.86f));
                workingPath.Add(new Vector2(-0.5f, -0.86f));
                workingPath.Add(new Vector2(-1f, 0f));
                workingPath.Add(new Vector2(-0.5f, 0.86f));

                DrawLinePath(workingPath, color, 1f);
            }
            // A closed unit square, scaled and placed the same way as the other world markers.
            void DrawTargetBox(Camera cam, Vector3 targetPosition, Color color, float size)
            {
                if (!IsPlayerValid)
                    return;

                workingPath.Clear();
                workingPath.Add(new Vector2(-1f, 1f));
                workingPath.Add(new Vector2(1f, 1f));
                workingPath.Add(new Vector2(1f, -1f));
                workingPath.Add(new Vector2(-1f, -1f));

                float distance = Vector3.Distance(cam.transform.position, targetPosition);

                Shapes.Draw.Matrix = Matrix4x4.TRS(targetPosition, cam.transform.rotation, GetScreenScale(distance, size));

                DrawLinePath(workingPath, color, 1f);
            }

            void DrawGameRadar(Camera cam)
            {
                // Radar shapes are drawn in the local space of RadarShapes, so both axes span
                // -Half to Half.
                Shapes.Draw.Matrix = RadarShapes.localToWorldMatrix;

                float Half = RadarSize * 0.5f;

                // Frame
                using (Shapes.Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
                {
                    Shapes.Draw.Color = BaseColor;
                    Shapes.Draw.BlendMode = ShapesBlendMode.Additive;
                    Shapes.Draw.Thickness = 1.5f;

                    workingPath.Clear();
                    workingPath.Add(new Vector2(-Half, -Half));
                    workingPath.Add(new Vector2(-Half, Half));
                    workingPath.Add(new Vector2(Half, Half));
                    workingPath.Add(new Vector2(Half, -Half));

                    DrawLinePath(workingPath, BaseColor, 1f);

                    Shapes.Draw.Thickness = 0.5f;

                    // Six tick marks per side, spaced a sixth of the size apart from the left or
                    // bottom edge. With a size of 200 they sit at -100, -66.7, -33.3, 0, 33.3 and
                    // 66.7, each reaching from 0.9 to 0.95 of the half-size.
                    for (int i = 0; i < 6; i++)
                    {
                        float segmentSize = RadarSize / 6f;

                        Shapes.Draw.Line(new Vector2(((segmentSize * i) - Half), Half * 0.95f), new Vector3(((segmentSize * i) - Half), Half * 0.9f));
                        Shapes.Draw.Line(new Vector2(((segmentSize * i) - Half), -Half * 0.95f), new Vector3(((segmentSize * i) - Half), -Half * 0.9f));

                        Shapes.Draw.Line(new Vector2(-Half * 0.95f, ((segmentSize * i) - Half)), new Vector3(-Half * 0.9f, ((segmentSize * i) - Half)));
                        Shapes.Draw.Line(new Vector2(Half * 0.95f, ((segmentSize * i) - Half)), new Vector3(Half * 0.9f, ((segmentSize * i) - Half)));
                    }
                }

                if (!IsPlayerValid)
                    return;

                Shapes.Draw.Color = BaseColor;
                Shapes.Draw.BlendMode = ShapesBlendMode.Additive;
                Shapes.Draw.ThicknessSpace = ThicknessSpace.Pixels;

                // Added to every track position, so a track at the local origin sits at the bottom
                // edge of the scope, where the player is on a B-scope.
                Vector3 up = Vector3.down * Half * 1f;

                using (Shapes.Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
                {

                    // Draw Range Marks
                    float currentRange = Maths.Remap(0f, 1f, -Half, Half, Player.Radar.Data.EffectiveRange / RadarRangeMeters);

                    if (currentRange < Half)
                    {
                        DashStyle.FixedDashCount(DashType.Basic, 6f, 0.5f, DashSnapping.EndToEnd, 0f, 1f);
                        using Shapes.DashStack dashStack = Shapes.Draw.DashedScope();
                        Shapes.Draw.Line(new Vector3(-Half, currentRange), new Vector3(Half, currentRange), 0.5f);

                    }

                    // The maximum-range line is solid and is likewise skipped once it would reach
                    // the top edge or beyond.
                    currentRange = Maths.Remap(0f, 1f, -Half, Half, Player.Radar.Data.MaxRange / RadarRangeMeters);

                    if (currentRange < Half)
                        Shapes.Draw.Line(new Vector2(-Half, currentRange), new Vector3(Half, currentRange), 0.5f);

                    Shapes.Draw.Thickness = 1f;

                    foreach (GameRadarTrack track in RadarTracks)
                    {
                        Color c = track.IsFriendly ? FriendlyRadarTrackColor : EnemyRadarTrackColor;

                        Vector3 position = track.LocalScreenPosition + up;

                        // Clamping pins contacts beyond the displayed range, or off either side,
                        // to the frame edge instead of hiding them.
                        position.x = Mathf.Clamp(position.x, -Half, Half);
                        position.y = Mathf.Clamp(position.y, -Half, Half);

                        switch (track.TrackType)
                        {
                            case GameRadarTrackType.Aircraft:
                                // Locked contacts are drawn larger, filled and ringed; the same
                                // flag feeds all three options.
                                DrawAircraftIcon(position, track.Heading, c, track.IsLocked, track.IsLocked, track.IsLocked);
                                break;
                            case GameRadarTrackType.AntiAir:
                                DrawAntiAirIcon(position, c, track.IsLocked, track.IsLocked, track.IsLocked);
                                break;
                            case GameRadarTrackType.Vehicle:
                                DrawVehicleIcon(position, c, track.IsLocked, track.IsLocked, track.IsLocked);
                                break;
                        }

                        // A locked contact also gets full-width and full-height lines through it,
                        // drawn halfway between the base color and white.
                        if (track.IsLocked)
                        {
                            Color lineColor = Color.Lerp(BaseColor, Color.white, 0.5f);

                            Shapes.Draw.Line(new Vector2(position.x, Half), new Vector2(position.x, -Half), 0.5f, lineColor);
                            Shapes.Draw.Line(new Vector2(-Half, position.y), new Vector2(Half, position.y), 0.5f, lineColor);
                        }


                    }
                }
            }

            // Copies the points into a new PolygonPath; the callers dispose it through using.
            PolygonPath ToPolygonPath(List<Vector2> path)
            {
                PolygonPath polygonPath = new();

                polygonPath
                    .AddPoints(path);

                return polygonPath;
            }

            // Rotates the icon by heading about the screen axis. The outline is a triangle plus a
            // stem from the nose out to twice the radius, showing direction. PushMatrix and
            // PopMatrix restore the matrix so icons don't compound transforms.
            void DrawAircraftIcon(Vector3 position, float heading, Color color, bool isExpanded, bool isFilled, bool hasRing, bool isFlashing = false)
            {
                Matrix4x4 trs = Matrix4x4.TRS(position, Quaternion.AngleAxis(heading, Vector3.forward), Vector3.one);

                Shapes.Draw.PushMatrix();

                Shapes.Draw.ApplyMatrix(trs);

                float radius = isExpanded ? 12f : 9f;

                if (isFlashing)
                {
                    // When flashing, the color turns fully black for the third of each cycle where
                    // the sine exceeds 0.5, which shows as blank under additive blending.
                    color = Color.Lerp(color, Color.black, Mathf.Sin(Time.time * 30f) > 0.5f ? 1f : 0f);
                }

                workingPath.Clear();
                workingPath.Add(new Vector2(0f, radius));
                workingPath.Add(new Vector2(-radius, -radius));
                workingPath.Add(new Vector2(radius, -radius));
                workingPath.Add(new Vector2(0f, radius));
                workingPath.Add(new Vector2(0f, radius * 2f));

                DrawLinePath(workingPath, color, 1f);

                if (isFilled)
                {
                    using PolygonPath path = new PolygonPath();

                    path.AddPoint(new Vector2(0f, radius));
                    path.AddPoint(new Vector2(-radius, -radius));
                    path.AddPoint(new Vector2(radius, -radius));
                    path.AddPoint(new Vector2(0f, radius));

                    Shapes.Draw.Polygon(path, PolygonTriangulation.FastConvexOnly, color);
                }

                if (hasRing)
                {
                    Shapes.Draw.Ring(Vector3.zero, 16f, 1f, color);
                }

                Shapes.Draw.PopMatrix();
            }
            // An unrotated square with an outline at half the given color's brightness and, when
            // filled, a solid fill in the full color.
            void DrawVehicleIcon(Vector3 position, Color color, bool isExpanded, bool isFilled, bool hasRing)
            {
                Matrix4x4 trs = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);

                Shapes.Draw.PushMatrix();

                Shapes.Draw.ApplyMatrix(trs);

                float radius = isExpanded ? 6f : 4f;

                Color c1 = Color.Lerp(color, Color.black, 0.5f);

                workingPath.Clear();
                workingPath.Add(new Vector2(-radius, -radius));
                workingPath.Add(new Vector2(-radius, radius));

                workingPath.Add(new Vector2(radius, radius));
                workingPath.Add(new Vector2(radius, -radius));

                DrawLinePath(workingPath, c1, 1f);

                if (isFilled)
                {
                    using PolygonPath path = ToPolygonPath(workingPath);

                    Shapes.Draw.Polygon(path, PolygonTriangulation.FastConvexOnly, color);
                }

                if (hasRing)
                {
                    Shapes.Draw.Ring(Vector3.zero, 9f, 1f, color);
                }

                Shapes.Draw.PopMatrix();
            }
            // An unrotated hexagon that is wider than it is tall: 1.2 times the radius to each
            // side and the radius up and down.
            void DrawAntiAirIcon(Vector3 position, Color color, bool isExpanded, bool isFilled, bool hasRing, bool isFlashing = false)
            {
                Matrix4x4 trs = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);

                Shapes.Draw.PushMatrix();

                Shapes.Draw.ApplyMatrix(trs);

                float radius = isExpanded ? 12f : 9f;

                workingPath.Clear();
                workingPath.Add(new Vector2(-radius * 1.2f, 0));
                workingPath.Add(new Vector2(-radius * 0.6f, radius));
                workingPath.Add(new Vector2(radius * 0.6f, radius));
                workingPath.Add(new Vector2(radius * 1.2f, 0f));
                workingPath.Add(new Vector2(radius * 0.6f, -radius));
                workingPath.Add(new Vector2(-radius * 0.6f, -radius));


                DrawLinePath(workingPath, color, 1f);

                if (isFilled)
                {
                    using PolygonPath path = ToPolygonPath(workingPath);

                    Shapes.Draw.Polygon(path, PolygonTriangulation.FastConvexOnly, color);

                }

                if (hasRing)
                {
                    Shapes.Draw.Ring(Vector3.zero, 15f, 1f, color);
                }

                Shapes.Draw.PopMatrix();
            }
            // Draws a closed loop: the modulo joins the last point back to the first, so n points
            // give n segments, and an empty list draws nothing.
            void DrawLinePath(List<Vector2> path, Color color, float scale)
            {
                for (int i = 0; i < path.Count; i++)
                {
                    Shapes.Draw.Line(path[i] * scale, path[(i + 1) % path.Count] * scale, color);
                }
            }

            // Draws n - 1 segments, leaving the path open between its last and first points.
            void DrawLinePathOpen(List<Vector2> path, Color color, float scale)
            {
                for (int i = 0; i < path.Count - 1; i++)
                {
                    Shapes.Draw.Line(path[i] * scale, path[(i + 1) % path.Count] * scale, color);
                }
            }

            // Draws in RWRShapes local space: an outer ring at half the size, an inner ring at
            // half that, crosshairs, and two lines showing the radar's half field of view on
            // either side of straight up.
            void DrawGameRWR(Camera cam)
            {
                float Half = RWRSize * 0.5f;

                Shapes.Draw.Matrix = RWRShapes.localToWorldMatrix;

                Shapes.Draw.Color = BaseColor;
                Shapes.Draw.BlendMode = ShapesBlendMode.Additive;

                using (Shapes.Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
                {
                    Shapes.Draw.Ring(Vector3.zero, Half, 2f);
                    Shapes.Draw.Ring(Vector3.zero, Half * 0.5f, 0.25f);

                    Shapes.Draw.Thickness = 0.5f;

                    Shapes.Draw.Line(Vector3.left * Half, Vector3.right * Half);
                    Shapes.Draw.Line(Vector3.up * Half, Vector3.down * Half);

                    // With a 60-degree field of view the half angle is 30 degrees, so the lines
                    // end at (±0.5, 0.866) times Half.
                    float fovRad = (Player.Radar.Data.FieldOfView / 2f) * Mathf.Deg2Rad;

                    Shapes.Draw.Thickness = 0.5f;

                    Shapes.Draw.Line(Vector3.zero, new Vector3(Mathf.Sin(fovRad), Mathf.Cos(fovRad)) * Half);
                    Shapes.Draw.Line(Vector3.zero, new Vector3(-Mathf.Sin(fovRad), Mathf.Cos(fovRad)) * Half);

                    foreach (GameRadarTrack track in RWRTracks)
                    {
                        // Friendly contacts keep the friendly color. An enemy is red when locking
                        // the player, yellow when tracking, and otherwise the enemy color.
                        Color c = FriendlyRadarTrackColor;

                        if (track.IsEnemy)
                        {
                            if (track.IsLocked)
                                c = RWRLockedColor;
                            else if (track.IsTracking)
                                c = RWRTrackingColor;
                            else
                                c = EnemyRadarTrackColor;
                        }

                        // Limiting the length keeps every contact inside the outer ring.
                        Vector3 position = Vector3.ClampMagnitude(track.LocalScreenPosition, Half);

                        switch (track.TrackType)
                        {
                            case GameRadarTrackType.Aircraft:
                                // Contacts that are tracking or locking are filled, and locked
                                // ones are enlarged. Locked aircraft also flash, and no rings are
                                // drawn on this display.
                                DrawAircraftIcon(position, track.Heading, c, track.IsLocked, track.IsLocked || track.IsTracking, false, track.IsLocked);
                                break;
                            case GameRadarTrackType.AntiAir:
                                DrawAntiAirIcon(position, c, track.IsLocked, track.IsLocked || track.IsTracking, false, track.IsLocked);
                                break;
                            case GameRadarTrackType.Vehicle:
                                DrawVehicleIcon(position, c, track.IsLocked, track.IsLocked || track.IsTracking, false);
                                break;
                        }
                    }
                }
            }

        }
    }
}
