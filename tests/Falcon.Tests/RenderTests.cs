/*
 * Checks the game's rendering-side components inside a headless player, and every test follows the
 * same path. LoadScene builds a fresh scene around a main camera, Set wires private fields by
 * reflection inside the builder, and Player steps frames or seconds before the assertions read
 * widths, transforms, particle counts, volume values or a saved file. The static log hook feeds
 * s_Exceptions for the whole test class, and LoadScene clears it, so a test sees only exceptions
 * logged since its own scene loaded. Several expected numbers assume a 1920×1080 screen, so the
 * one test that changes the resolution restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Falcon;
using Falcon.Cockpits;
using Falcon.Effects;
using Falcon.Effects.Utilities;
using Falcon.Game2.Arena2;
using Falcon.Game2.Cameras;
using Falcon.ShapesUI;
using Falcon.UI;
using Falcon.Weapons;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

namespace Falcon.Tests
{
    // Cameras, renderers and particles as the game's effects and HUD drawers use them.
    public class RenderTests
    {
        /// <summary>
        /// Shared by all tests and filled by the handler below; only LoadScene empties it.
        /// </summary>
        static readonly List<string> s_Exceptions = new List<string>();

        /// <summary>
        /// Runs once per type, so the log handler is attached a single time for the whole test run
        /// rather than once per test.
        /// </summary>
        static RenderTests()
        {
            Application.logMessageReceived += (text, stack, type) =>
            {
                // Only exceptions are kept; errors and warnings pass through unrecorded, so
                // Assert.Empty here does not catch logged errors.
                if (type == LogType.Exception) s_Exceptions.Add(text);
            };
        }

        // A scene with a main camera at the origin looking down +z, plus what the test builds.
        static Camera LoadScene(Action build)
        {
            // Reset comes first so objects and scenes from an earlier test can't take part in this
            // one's frames.
            Player.Reset();
            s_Exceptions.Clear();
            // The camera is assigned inside the scene builder; returning it afterwards relies on
            // LoadFirstScene having run the builder by the time it returns.
            Camera cam = null;
            Player.RegisterScene("Render", () =>
            {
                // The MainCamera tag makes this the camera that Camera.main finds.
                GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
                cam = go.AddComponent<Camera>();
                // The test's objects are created after the camera, inside the same scene load, so
                // their components wake up with the camera already present.
                build();
            });
            Player.LoadFirstScene("Render");
            return cam;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            // worldPositionStays false keeps the child's local position, rotation and scale at
            // identity relative to the parent.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Reaches serialized private fields by name. A misspelled or base-class private field
        /// makes GetField return null, and the call then fails with a NullReferenceException rather
        /// than being skipped.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        // Width in world units that shows as `pixels` at `distance` with the camera's vertical fov and the screen height.
        static float WidthForPixels(float pixels, float distance, float fov) => pixels * distance * fov / (Mathf.Rad2Deg * Screen.height);

        [Fact]
        public void PixelPerfectTrailWidensAFarTrailToItsMinimumPixelSize()
        {
            TrailRenderer trail = null;
            Camera cam = LoadScene(() =>
            {
                GameObject go = new GameObject("Tracer");
                go.transform.position = new Vector3(0f, 0f, 50f);
                trail = go.AddComponent<TrailRenderer>();
                trail.widthMultiplier = 0.05f;
                Set(go.AddComponent<PixelPerfectTrail>(), "trail", trail);
            });

            Player.Frame();
            // At 50 m the 0.05 width is under 1.5 px, so the expected width is the widened ≈
            // 0.0727 from the example above.
            Assert.Equal(WidthForPixels(1.5f, 50f, 60f), trail.widthMultiplier, 5);

            // Zooming in (narrower fov) makes the trail big enough on screen: back to its own width.
            cam.fieldOfView = 10f;
            // At 10° the same 1.5 px at 50 m needs only ≈ 0.0121, which is below 0.05, so the
            // trail's own width wins.
            Player.Frame();
            Assert.Equal(0.05f, trail.widthMultiplier, 5);
            Assert.Empty(s_Exceptions);
        }

        [Fact]
        public void PixelPerfectLineMeasuresALongLineFromItsEndsAndMiddle()
        {
            LineRenderer line = null;
            LoadScene(() =>
            {
                GameObject go = new GameObject("Laser");
                line = go.AddComponent<LineRenderer>();
                line.widthMultiplier = 0.1f;
                line.positionCount = 3;
                // Points at 100, 200 and 300 m straight ahead of the camera at the origin.
                line.SetPositions(new[] { new Vector3(0f, 0f, 100f), new Vector3(0f, 0f, 200f), new Vector3(0f, 0f, 300f) });
                PixelPerfectLine ppl = go.AddComponent<PixelPerfectLine>();
                Set(ppl, "line", line);
                Set(ppl, "isLongLine", true);
            });

            Player.Frame();
            // The expected width is the one for 200 m, the middle point's distance, and not the
            // one for the nearer end at 100 m.
            Assert.Equal(WidthForPixels(1.5f, 200f, 60f), line.widthMultiplier, 5);
        }

        [Fact]
        public void EachEnabledCameraRendersAndTheLastInDepthOrderSetsTheWidth()
        {
            TrailRenderer trail = null;
            Camera far = null;
            Camera near = LoadScene(() =>
            {
                GameObject go = new GameObject("Tracer");
                go.transform.position = new Vector3(0f, 0f, 300f);
                trail = go.AddComponent<TrailRenderer>();
                trail.widthMultiplier = 0.05f;
                Set(go.AddComponent<PixelPerfectTrail>(), "trail", trail);
                // A second camera behind the origin, 600 m from the tracer at z = 300. Its depth
                // of -1 puts it before the main camera at first.
                far = new GameObject("Overview").AddComponent<Camera>();
                far.transform.position = new Vector3(0f, 0f, -300f);
                far.depth = -1f;
            });
            // Moved after loading, so the main camera is 100 m from the tracer.
            near.transform.position = new Vector3(0f, 0f, 200f);

            Player.Frame();
            // The main camera renders last here, so its 100 m distance decides the final width.
            Assert.Equal(WidthForPixels(1.5f, 100f, 60f), trail.widthMultiplier, 5);

            // The main camera now renders first; the other one, 600 m away, last.
            near.depth = -2f;
            Player.Frame();
            Assert.Equal(WidthForPixels(1.5f, 600f, 60f), trail.widthMultiplier, 5);

            // A disabled camera does not render, so the remaining main camera sets the width
            // again.
            far.enabled = false;
            Player.Frame();
            Assert.Equal(WidthForPixels(1.5f, 100f, 60f), trail.widthMultiplier, 5);
        }

        [Fact]
        public void PixelPerfectMinParticleSizeFollowsTheScreenWidth()
        {
            ParticleSystemRenderer renderer = null;
            LoadScene(() =>
            {
                GameObject go = new GameObject("Smoke");
                go.AddComponent<ParticleSystem>();
                renderer = go.AddComponent<ParticleSystemRenderer>();
                Set(go.AddComponent<PixelPerfectMinParticleSize>(), "particleRenderer", renderer);
            });

            // 1280 wide, so the expected minimum size is 1 / 1280 of the screen.
            Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            try
            {
                Player.Frame();
                Assert.Equal(1f / 1280f, renderer.minParticleSize, 6);
            }
            finally
            {
                // Restored even when the assertion fails, because the other tests' expected
                // numbers use a 1920×1080 screen.
                Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
            }
        }

        [Fact]
        public void BillboardTurnsToEachCameraOnlyWhileItsMeshIsVisible()
        {
            GameObject board = null;
            MeshRenderer mesh = null;
            Camera cam = LoadScene(() =>
            {
                board = new GameObject("Sign");
                board.transform.position = new Vector3(10f, 0f, 10f);
                mesh = board.AddComponent<MeshRenderer>();
                board.AddComponent<Billboard>();
            });

            Player.Frame();
            // The board at (10, 0, 10) faces the camera at the origin, so its forward is the
            // direction (-1, 0, -1) toward the camera.
            Assert.True((board.transform.forward - new Vector3(-1f, 0f, -1f).normalized).magnitude < 1e-4f);

            mesh.enabled = false;
            // Moved while the mesh is hidden. The assertion that follows expects the board to keep
            // its old facing.
            cam.transform.position = new Vector3(10f, 0f, 0f);
            Player.Frame();
            Assert.True((board.transform.forward - new Vector3(-1f, 0f, -1f).normalized).magnitude < 1e-4f);

            mesh.enabled = true;
            Player.Frame();
            // Visible again, the board turns toward the camera now at (10, 0, 0): straight back
            // along -z.
            Assert.True((board.transform.forward - Vector3.back).magnitude < 1e-4f);
        }

        [Fact]
        public void VectorNumberDrawsForEveryCameraWithoutErrors()
        {
            ShapesUIVectorNumber number = null;
            LoadScene(() =>
            {
                GameObject go = new GameObject("Counter");
                go.transform.position = new Vector3(1f, 2f, 3f);
                number = go.AddComponent<ShapesUIVectorNumber>();
                // A negative number with six leading zeroes covers both the sign and the zero
                // padding in one draw.
                number.Number = -4071;
                number.LeadingZeroes = 6;
                // A second camera so the drawer runs more than once per frame.
                new GameObject("Second Camera").AddComponent<Camera>();
            });

            Player.Frame();
            // The drawer leaves its own space as the draw matrix after drawing for the last camera.
            Assert.Equal(number.transform.localToWorldMatrix, Draw.Matrix);
            // The thickness space is expected to be left at Noots after drawing as well.
            Assert.Equal(ThicknessSpace.Noots, Draw.ThicknessSpace);
            Assert.Empty(s_Exceptions);
        }

        [Fact]
        public void CamouflageGivesEachRendererItsOwnMaterialAndLeavesTheSharedOneAlone()
        {
            // A null shader is enough here because only material properties and identities are
            // checked.
            Material shared = new Material((Shader)null) { name = "Hull" };
            Texture[] camos = { new Texture2D(4, 4), new Texture2D(4, 4) };
            MeshRenderer wing = null, tail = null;
            LoadScene(() =>
            {
                GameObject plane = new GameObject("Plane");
                wing = new GameObject("Wing").AddComponent<MeshRenderer>();
                tail = new GameObject("Tail").AddComponent<MeshRenderer>();
                foreach (MeshRenderer r in new[] { wing, tail })
                {
                    r.transform.SetParent(plane.transform);
                    r.sharedMaterial = shared;
                }
                Camouflage camo = plane.AddComponent<Camouflage>();
                Set(camo, "CamoTextures", camos);
                Set(camo, "StartsWithCamo", true);
                // Index 5 is beyond the two textures. The assertions expect valid per-renderer
                // textures anyway, with the tail getting the second one.
                Set(camo, "StartCamoIndex", 5);
            });

            Player.Frame();
            int factor = Shader.PropertyToID("_CamoFactor");
            Assert.NotSame(wing.sharedMaterial, tail.sharedMaterial);
            // Each renderer has its own instance, distinct from the shared material.
            Assert.NotSame(shared, wing.sharedMaterial);
            Assert.Equal(1f, wing.sharedMaterial.GetFloat(factor));
            Assert.Same(camos[1], tail.sharedMaterial.GetTexture("_CamoTex"));
            Assert.Equal(new Vector4(0.2f, 0.2f, 0f, 0f), tail.sharedMaterial.GetVector("_CamoTex_TO"));
            // The shared material's factor is still 0, so turning camouflage on did not write to
            // the material that both renderers started with.
            Assert.Equal(0f, shared.GetFloat(factor));

            // Later changes go to the same per-renderer instances.
            Material wingOwn = wing.sharedMaterial;
            wing.GetComponentInParent<Camouflage>().SetCamouflage(false, 0);
            // Renderer.material copies a material the renderer doesn't already own. Getting back
            // the same object shows the renderer kept the instance created earlier.
            Assert.Same(wingOwn, wing.material);
            Assert.Equal(0f, wingOwn.GetFloat(factor));
        }

        [Fact]
        public void CullWithDistanceSwitchesEmissionAndTheParticlesDieOut()
        {
            ParticleSystem smoke = null;
            Camera cam = LoadScene(() =>
            {
                GameObject go = new GameObject("Smoke");
                // 50 m in front of the camera at the origin.
                go.transform.position = new Vector3(0f, 0f, 50f);
                smoke = go.AddComponent<ParticleSystem>();
                var main = smoke.main;
                // A fixed one-second lifetime at 30 a second gives about 30 particles alive at
                // steady state.
                main.startLifetime = 1f;
                var emission = smoke.emission;
                emission.rateOverTime = 30f;
                go.AddComponent<CullWithDistance>().TargetParticleSystem = smoke;
            });

            Player.RunSeconds(2f);
            Assert.True(smoke.isEmitting);
            Assert.InRange(smoke.particleCount, 28, 31); // one second of particles alive at 30 a second

            // Now 150 m away. The assertions below expect emission to be switched off at this
            // distance.
            cam.transform.position = new Vector3(0f, 0f, -100f);
            Player.RunSeconds(0.5f);
            Assert.False(smoke.emission.enabled);
            // Half a second later about half of the one-second particles have expired: roughly 15
            // remain.
            Assert.InRange(smoke.particleCount, 13, 16);
            Player.RunSeconds(0.6f);
            // After 1.1 s in total, every particle has outlived its one-second lifetime.
            Assert.Equal(0, smoke.particleCount);
            // The system still counts as playing: only emission was turned off, and the system was
            // never stopped.
            Assert.True(smoke.isPlaying);
        }

        [Fact]
        public void ThrottleableParticleSystemStopsAndLetsItsParticlesFinish()
        {
            ParticleSystem exhaust = null;
            LoadScene(() =>
            {
                exhaust = new GameObject("Exhaust").AddComponent<ParticleSystem>();
                var main = exhaust.main;
                // Lifetimes between 0.5 and 1 s, so stopping needs up to one second to empty the
                // system.
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1f);
                var emission = exhaust.emission;
                emission.rateOverTime = 40f;
            });
            // Built in code around the scene's system rather than added as a component. With
            // ThrottleUpSpeed 0, the test expects a throttle change to reach the rate at once.
            ThrottleableParticleSystem throttled = new ThrottleableParticleSystem(exhaust) { ThrottleUpSpeed = 0f };

            Player.Frame();
            Assert.True(throttled.IsPlaying); // played on activation
            throttled.Throttle = 0.25f;
            // 40 a second × 0.25 = 10 a second.
            Assert.Equal(10f, exhaust.emission.rateOverTime.constant);
            Player.RunSeconds(3f);
            // At 10 a second with 0.5–1 s lifetimes, about 5 to 10 particles are alive; the range
            // leaves slack on both sides.
            Assert.InRange(exhaust.particleCount, 4, 12);

            throttled.Stop();
            Assert.False(exhaust.isEmitting);
            // Stopping ends emission but keeps IsPlaying true while the existing particles finish.
            Assert.True(throttled.IsPlaying);
            // 1.1 s exceeds the longest lifetime of 1 s, so every particle is gone and the state
            // becomes stopped.
            Player.RunSeconds(1.1f);
            Assert.True(throttled.IsStopped);
            Assert.Equal(0, exhaust.particleCount);

            throttled.IsPaused = true; // from stopped: nothing to pause
            Assert.True(throttled.IsStopped);
            throttled.Play();
            Assert.True(exhaust.isEmitting);
        }

        [Fact]
        public void FlightPathMarkerSitsWhereTheVelocityProjectsOnTheScreen()
        {
            HudFlightPathMarker marker = null;
            RectTransform self = null;
            Image fpm = null;
            Camera cam = LoadScene(() =>
            {
                GameObject hud = new GameObject("HUD", typeof(RectTransform));
                GameObject mark = Child(hud, "FPM", typeof(RectTransform));
                fpm = mark.AddComponent<Image>();
                self = mark.GetComponent<RectTransform>();
                marker = hud.AddComponent<HudFlightPathMarker>();
                // The HUD's own rect is the surface the velocity is projected onto; "self" is the
                // marker moved across it.
                Set(marker, "projectionRect", hud.GetComponent<RectTransform>());
                Set(marker, "self", self);
                Set(marker, "fpm", fpm);
            });
            marker.CockpitCamera = cam;
            float tanHalfFov = Mathf.Tan(30f * Mathf.Deg2Rad);
            // The HUD canvas faces the camera 100 m ahead, a unit a pixel, and moves with it.
            Transform hudTransform = marker.transform;
            hudTransform.SetParent(cam.transform, false);
            hudTransform.localPosition = new Vector3(0f, 0f, 100f);
            // At 100 m the view is 2 × 100 × tan 30° ≈ 115.5 m tall, so dividing by 1080 makes one
            // canvas unit one screen pixel.
            hudTransform.localScale = Vector3.one * (2f * 100f * tanHalfFov / 1080f);

            // Climbing at a tenth of the forward speed: the marker is above the middle.
            marker.velocity = new Vector3(0f, 10f, 100f);
            Player.Frame();
            Assert.True(fpm.enabled);
            // tan of the climb angle is 10 / 100 = 0.1. Against tan 30° ≈ 0.577 for the
            // half-height of 540 pixels, that gives ≈ 93.5 units up.
            Assert.True((self.localPosition - new Vector3(0f, 0.1f / tanHalfFov * 540f, 0f)).magnitude < 0.01f);

            // Yawed 10 degrees right of a straight flight path: the marker is left of the middle.
            cam.transform.rotation = Quaternion.Euler(0f, 10f, 0f);
            marker.velocity = Vector3.forward;
            Player.RunSeconds(0.1f);
            // The horizontal half-width is tan 30° × 1920 / 1080 ≈ 1.026 in tangent terms. tan 10°
            // ≈ 0.176 divided by that, times 960, gives x ≈ -164.9.
            float x = -Mathf.Tan(10f * Mathf.Deg2Rad) / (tanHalfFov * 1920f / 1080f) * 960f;
            Assert.True((self.localPosition - new Vector3(x, 0f, 0f)).magnitude < 0.01f);

            // Flying backwards (relative to the view): hidden where it was.
            marker.velocity = Vector3.back;
            Player.RunSeconds(0.1f);
            Assert.False(fpm.enabled);
            // When hidden, the marker stays where it last was instead of jumping to a projection
            // behind the camera.
            Assert.True((self.localPosition - new Vector3(x, 0f, 0f)).magnitude < 0.01f);
        }

        [Fact]
        public void StrategicTargetVisualFitsItsLabelToEachCamera()
        {
            // The visual prefab is built as an asset outside the scene, and the target creates its
            // own instance from it.
            StrategicTarget2Visual prefab = Player.CreateAsset(() =>
            {
                GameObject go = new GameObject("TargetVisual");
                StrategicTarget2Visual v = go.AddComponent<StrategicTarget2Visual>();
                // Each disc field is set by reflection to a child of the same name, so Find can
                // fetch it later.
                foreach (string disc in new[] { "CaptureArc", "CaptureFill", "OutlineDisc" })
                    Set(v, disc, Child(go, disc).AddComponent<Disc>());
                Set(v, "NameText", Child(go, "Name").AddComponent<TextMeshPro>());
                return v;
            });
            StrategicTarget2 target = null;
            Camera cam = LoadScene(() =>
            {
                GameObject go = new GameObject("Factory");
                target = go.AddComponent<StrategicTarget2>();
                target.DebugFaction = "";
                target.DisplayName = "Factory";
                target.VisualsPrefab = prefab;
            });
            target.IsTargetArenaActive = true;
            // Placed so its distance from the target at the origin is exactly sqrt(8000² − 2000² +
            // 2000²) = 8000.
            cam.transform.position = new Vector3(0f, 2000f, -Mathf.Sqrt(8000f * 8000f - 2000f * 2000f));
            StrategicTarget2Visual visual = target.GetComponentInChildren<StrategicTarget2Visual>();
            Transform label = visual.transform.Find("Name");

            Player.Frame();
            // 8000 / 6000 ≈ 1.333 at the 60° fov.
            Assert.Equal(8000f / 6000f, label.localScale.x, 4);
            // The label's forward points from the camera toward the label, so its text faces the
            // viewer.
            Assert.True((label.forward - (label.position - cam.transform.position).normalized).magnitude < 1e-4f);
            Disc arc = visual.transform.Find("CaptureArc").GetComponent<Disc>();
            Assert.Equal(500f, arc.Radius);
            // An arc ending at 2π is drawn as a full circle.
            Assert.Equal(2f * Mathf.PI, arc.AngRadiansEnd, 4);
            Assert.Equal("Factory", label.GetComponent<TextMeshPro>().text.Trim());

            // Zoomed to half the field of view, the label is drawn half the size.
            cam.fieldOfView = 30f;
            Player.Frame();
            // The expected scale is linear in the fov: going from 60° to 30° halves it, instead of
            // following the ratio of the tangents.
            Assert.Equal(8000f / 6000f / 2f, label.localScale.x, 4);
            Assert.Empty(s_Exceptions);
        }

        [Fact]
        public void GEffectVisualSetsTheVolumesOwnOverridesWithinTheirRanges()
        {
            VolumeProfile shared = ScriptableObject.CreateInstance<VolumeProfile>();
            // Overrides present on the shared profile are the ones the effect can find through
            // volume.profile.
            shared.Add<Vignette>();
            shared.Add<ColorAdjustments>();
            Volume volume = null;
            LoadScene(() =>
            {
                GameObject go = new GameObject("Blackout");
                volume = go.AddComponent<Volume>();
                volume.sharedProfile = shared;
                GEffectVisual fx = go.AddComponent<GEffectVisual>();
                Set(fx, "BlackoutVolume", volume);
                fx.Blackout = 1f;
                fx.Redout = 1f;
                fx.RedoutColor.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.red, 1f) },
                    new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            });

            // Enabled at full blackout and redout: 1.5 vignette and -120 saturation, clamped.
            volume.profile.TryGet(out Vignette vignette);
            volume.profile.TryGet(out ColorAdjustments color);
            // The vignette is held to its upper bound of 1.
            Assert.Equal(1f, vignette.intensity.value);
            // Saturation is held to its lower bound of -100.
            Assert.Equal(-100f, color.saturation.value);
            Assert.Equal(-12f, color.postExposure.value, 4);
            // A redout of 1 samples the gradient's end key: red.
            Assert.Equal(Color.red, color.colorFilter.value);
            shared.TryGet(out Vignette sharedVignette);
            // Volume.profile works on a copy of the shared profile, so the asset's vignette keeps
            // its default of 0.
            Assert.Equal(0f, sharedVignette.intensity.value);

            // No player aircraft: the effect fades out on the first frame.
            Player.Frame();
            Assert.Equal(0f, vignette.intensity.value);
            Assert.Equal(0f, color.saturation.value);
            Assert.Equal(Color.white, color.colorFilter.value);
        }

        [Fact]
        public void LoadingScreenWaitsForItsOpenAndCloseAnimations()
        {
            LoadingScreen screen = null;
            Animation animation = null;
            LoadScene(() =>
            {
                GameObject go = new GameObject("LoadingScreen", typeof(RectTransform));
                animation = go.AddComponent<Animation>();
                // The clip names must match what LoadingScreen plays. The lengths, 0.5 s to open
                // and 0.25 s to close, set the waits checked below.
                animation.AddClip(new AnimationClip { name = "LoadingOpen", length = 0.5f }, "LoadingOpen");
                animation.AddClip(new AnimationClip { name = "LoadingClose", length = 0.25f }, "LoadingClose");
                screen = go.AddComponent<LoadingScreen>();
                Set(screen, "Animation", animation);
                foreach (string text in new[] { "ProgressLabel", "ProgressSubLabel", "ProgressText" })
                    Set(screen, text, Child(go, text, typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
                Set(screen, "ProgressBar", Child(go, "Bar", typeof(RectTransform)).GetComponent<RectTransform>());
            });

            // The awaiter is taken without awaiting. Its IsCompleted is polled while the player
            // steps time.
            UniTask.Awaiter open = screen.Open("Terrain").GetAwaiter();
            Player.RunSeconds(0.4f);
            Assert.True(animation.IsPlaying("LoadingOpen"));
            Assert.False(open.IsCompleted);
            Player.RunSeconds(0.15f);
            // 0.55 s has now passed the 0.5 s open clip.
            Assert.True(open.IsCompleted);

            UniTask.Awaiter close = screen.Close(true).GetAwaiter();
            Player.RunSeconds(0.2f);
            Assert.False(close.IsCompleted);
            Player.RunSeconds(0.1f);
            // 0.3 s has passed the 0.25 s close clip.
            Assert.True(close.IsCompleted);
            // Unity's overloaded == reports a destroyed object as null, so this shows Close(true)
            // destroyed the screen.
            Assert.True(screen == null);
        }

        [Fact]
        public void PhotoModeSavesAScreenSizedPngTakenWithTheOverlayHidden()
        {
            // A unique temp folder per run, so screenshots from other runs can't be counted.
            string dir = Path.Combine(Path.GetTempPath(), "falcon-photo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string cwd = Directory.GetCurrentDirectory();
            // The screenshot is looked up in a relative Screenshots folder, so the working
            // directory is pointed at the temp folder.
            Directory.SetCurrentDirectory(dir);
            try
            {
                GameObject overlay = null;
                Image shutter = null;
                LoadScene(() =>
                {
                    GameObject go = new GameObject("PhotoMode", typeof(RectTransform));
                    overlay = Child(go, "Overlay", typeof(RectTransform));
                    shutter = Child(go, "Shutter", typeof(RectTransform)).AddComponent<Image>();
                    Game2.UI.PhotoModeUI ui = go.AddComponent<Game2.UI.PhotoModeUI>();
                    Set(ui, "statusBox", Child(overlay, "Status", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
                    Set(ui, "UIParent", overlay);
                    Set(ui, "Shutter", shutter);
                });

                // Holding the right button hides the overlay before the shot is taken.
                Devices.SetMouseButton(1, true);
                Player.Frame();
                Assert.False(overlay.activeSelf);
                Devices.PressMouseButton(0);
                // Two frames after the left press, the file is expected on disk and the shutter
                // flash has begun.
                Player.RunFrames(2);
                Devices.SetMouseButton(1, false);

                string[] shots = Directory.GetFiles(Path.Combine(dir, "Screenshots"), "*.png");
                Assert.Single(shots);
                Assert.True(shutter.color.a > 0.8f); // the shutter flash has just started
                byte[] png = File.ReadAllBytes(shots[0]);
                // The fixed eight-byte PNG signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, png[..8]);
                // The IHDR width (offset 16) and height (offset 20) must match the 1920×1080
                // screen.
                Assert.Equal(1920, ReadBigEndian(png, 16));
                Assert.Equal(1080, ReadBigEndian(png, 20));
                // Offset 25 is the IHDR colour type.
                Assert.Equal(2, png[25]); // RGB, as the game's RGB24 texture
                // Offset 33 is the length of the chunk right after IHDR, whose data starts at 41;
                // the test reads it as the whole image data.
                int idat = ReadBigEndian(png, 33);
                using MemoryStream pixels = new MemoryStream();
                using (ZLibStream z = new ZLibStream(new MemoryStream(png, 41, idat), CompressionMode.Decompress)) z.CopyTo(pixels);
                // Each decompressed row is one filter byte plus 3 bytes per pixel: (1920 × 3 + 1)
                // × 1080.
                Assert.Equal((1920 * 3 + 1) * 1080, pixels.Length);
            }
            finally
            {
                // The working directory is restored before the delete, so the folder isn't in use
                // as the current directory when removed.
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// PNG stores integers most significant byte first. For example, 00 00 07 80 reads as 1920.
        /// </summary>
        static int ReadBigEndian(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
    }
}
