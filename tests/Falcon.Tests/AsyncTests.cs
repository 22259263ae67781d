/*
 * Each test registers a scene builder with Player, loads that scene, then advances frames or
 * seconds and checks the state between steps. Builders create the objects and use reflection to
 * fill their private fields, as a prefab would hold them. xUnit makes a new instance for each
 * test, so the constructor and Dispose wrap every test, and exceptions logged between them are
 * collected; every test ends by asserting there were none. Objects made in a builder exist only
 * once its scene loads, so the tests capture them in locals and use them after LoadFirstScene.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Effects;
using Falcon.Effects.Visibility;
using Falcon.UI;
using Falcon.Vehicles;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using Object = UnityEngine.Object;

namespace Falcon.Tests
{
    // The game's async flows (awaits on conditions, frames and delays, cancelled when their object goes),
    // driven by frames.
    public class AsyncTests : IDisposable
    {
        /// <summary>
        /// Text of each message logged as LogType.Exception. Asserting the list is empty fails a
        /// test on an exception that is only logged and never thrown to the test, such as one from
        /// a forgotten task.
        /// </summary>
        readonly List<string> exceptions = new List<string>();

        public AsyncTests()
        {
            // Reset runs before subscribing, so each test starts from a freshly reset Player.
            Player.Reset();
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Without this, the handler of a finished test stays on the static event and would keep
        /// collecting messages from later tests.
        /// </summary>
        public void Dispose() => Application.logMessageReceived -= OnLog;

        void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Exception) exceptions.Add(text);
        }

        /// <summary>
        /// Type.GetField returns null for an unknown name, so a misspelled field throws
        /// NullReferenceException at SetValue. Private fields declared on a base class are not
        /// found.
        /// </summary>
        static void Wire(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        /// <summary>
        /// With false, SetParent keeps the local position, rotation and scale as they are; a null
        /// parent leaves the object at the root.
        /// </summary>
        static T Add<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void DestroyingTheBindingsScreenEndsItsWaitAsCancelledWithoutAnError()
        {
            BindingsHandler screen = null;
            Player.RegisterScene("Menu", () =>
            {
                screen = new GameObject("BindingsScreen").AddComponent<BindingsHandler>();
                Wire(screen, "mapper", Add<ControlMapper>("ControlMapper", null));
            });
            Player.LoadFirstScene("Menu");

            UniTask run = screen.RunBindingsScreen();
            run.Forget();
            Player.RunFrames(5);
            // After five frames the screen's task is still pending; the test needs it still
            // running when the object goes.
            Assert.False(run.GetAwaiter().IsCompleted);

            Object.Destroy(screen.gameObject);
            // Two frames give the destruction, and the cancellation it causes, time to run before
            // the checks.
            Player.RunFrames(2);
            Assert.True(run.GetAwaiter().IsCompleted);
            // A cancelled task rethrows OperationCanceledException from GetResult. Together with
            // the empty log, this shows the wait ended as cancelled and not with another error.
            Assert.Throws<OperationCanceledException>(() => run.GetAwaiter().GetResult());
            Assert.Empty(exceptions);
        }

        // A building (no rigidbody) and a free body, both damageable, in the blast; a building out of reach.
        [Fact]
        public void ExplosionDamagesAtOnceAndPushesBodiesAFrameLater()
        {
            // Set only inside the builder, which runs when the scene loads.
            Damageable near = null, far = null, craftHull = null;
            Rigidbody craft = null;
            Player.RegisterScene("Range", () =>
            {
                Damageable Building(string name, Vector3 at)
                {
                    var box = new GameObject(name).AddComponent<BoxCollider>();
                    box.gameObject.layer = LayerIDs.Building.ID;
                    box.transform.position = at;
                    return box.gameObject.AddComponent<Damageable>();
                }
                near = Building("Hangar", new Vector3(6f, 0f, 0f));
                far = Building("Tower", new Vector3(60f, 0f, 0f));
                craft = new GameObject("Jet").AddComponent<Rigidbody>();
                // With gravity off, the only velocity the craft gets comes from the blast's push,
                // so the zero-velocity checks below test timing alone.
                craft.useGravity = false;
                // The craft is 8 from the blast origin, farther than the hangar at 6; the tower is
                // 60 away.
                craft.transform.position = new Vector3(0f, 0f, 8f);
                craftHull = craft.gameObject.AddComponent<Damageable>();
                var hull = Add<BoxCollider>("Hull", craft.transform);
                hull.gameObject.layer = LayerIDs.Aircraft.ID;
            });
            Player.LoadFirstScene("Range");
            Player.Frame();
            // The hangar's hit points are read once, after the first frame. The craft and tower
            // are compared against the same value, so all three are taken to start with equal hit
            // points.
            int full = near.HitPoints;

            Explosion.Trigger(new Explosion(Vector3.zero, 50f, 20f), new DamageSource { Damage = 100, Penetration = 1 });

            // Between 1 and 100 damage landed on the hangar, right after Trigger and with no frame
            // run.
            Assert.InRange(near.HitPoints, full - 100, full - 1);
            Assert.True(craftHull.HitPoints < full);
            // The craft, farther out, lost less than the hangar did.
            Assert.True(craftHull.HitPoints > near.HitPoints);
            Assert.Equal(full, far.HitPoints);
            // Damage is already applied at this point, but the body has not moved.
            Assert.Equal(Vector3.zero, craft.velocity);

            // The push is added a frame after the blast and moves the body in the physics step after that.
            Player.Frame();
            Assert.Equal(Vector3.zero, craft.velocity);
            Player.Frame();
            // The craft lies on +z from the blast, so it is pushed along +z.
            Assert.True(craft.velocity.z > 0.1f);
            Assert.Empty(exceptions);
        }

        // An ejection seat as the aircraft's pilot prefab holds it: body meshes, chute, rocket, damage.
        static PilotProxy Pilot(Vector3 at)
        {
            var body = new GameObject("Pilot").AddComponent<Rigidbody>();
            body.transform.position = at;
            body.isKinematic = true;
            var pilot = body.gameObject.AddComponent<PilotProxy>();
            // Each name serves as both the child object's name and the PilotProxy field it is
            // wired into; Shown reads the same fields later, so the names must match those fields
            // exactly.
            foreach (string mesh in new[] { "Parachute", "ParachuteFolded", "Cockpit", "Floating", "Seated", "Strings", "PilotShadowMesh", "ParachuteShadowMesh", "Shadow" })
            {
                var part = new GameObject(mesh);
                part.transform.SetParent(body.transform, false);
                Wire(pilot, mesh, part);
            }
            Wire(pilot, "Damage", body.gameObject.AddComponent<Damageable>());
            var seat = body.gameObject.AddComponent<SphereCollider>();
            seat.radius = 0.5f;
            // The seat and chute colliders start disabled; the ejection test expects the chute
            // collider to come on only once the parachute shows.
            seat.enabled = false;
            Wire(pilot, "Collider", seat);
            var chute = Add<BoxCollider>("Chute", body.transform);
            chute.enabled = false;
            Wire(pilot, "ChuteCollider", chute);
            var motor = Add<MissileMotorFX>("Rocket", body.transform);
            Wire(motor, "dotFX", motor.gameObject.AddComponent<ParticleSystem>());
            Wire(pilot, "RocketMotor", motor);
            var scaling = Add<SmartScaling>("Scaling", body.transform);
            scaling.enabled = false;
            Wire(pilot, "SmartScaling", scaling);
            return pilot;
        }

        /// <summary>
        /// Only non-public fields are looked up, so a public field would come back null and fail on
        /// the cast's activeSelf. activeSelf is the object's own flag, whatever its parents' state.
        /// </summary>
        static bool Shown(PilotProxy pilot, string mesh) =>
            ((GameObject)typeof(PilotProxy).GetField(mesh, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pilot)).activeSelf;

        [Fact]
        public void EjectionStagesFollowPhysicsTimeAndHoldWhileTimeStands()
        {
            PilotProxy pilot = null;
            Player.RegisterScene("Sky", () => pilot = Pilot(new Vector3(0f, 2000f, 0f)));
            Player.LoadFirstScene("Sky");
            Player.Frame();
            var motor = pilot.GetComponentInChildren<MissileMotorFX>();
            var chute = pilot.transform.Find("Chute").GetComponent<BoxCollider>();

            // The first stage happens inside Eject itself: state, motor and seated mesh are
            // checked before any frame runs.
            pilot.Eject(new Vector3(0f, 0f, 100f)).Forget();
            Assert.Equal(PilotProxy.EjectionState.Powered, pilot.EjectState);
            Assert.True(motor.IsRunning);
            Assert.True(Shown(pilot, "Seated"));

            Player.RunSeconds(0.9f);
            Assert.Equal(PilotProxy.EjectionState.Powered, pilot.EjectState);
            Player.RunSeconds(0.2f);
            // The powered stage therefore ends between 0.9 and 1.1 seconds of scaled time.
            Assert.Equal(PilotProxy.EjectionState.FreeFalling, pilot.EjectState);
            Assert.False(motor.IsRunning);

            // Five seconds pass at a time scale of zero and the state does not change, which shows
            // the stages count scaled time. Time.timeScale is global, so it is set back to 1 at
            // once.
            Time.timeScale = 0f;
            Player.RunSeconds(5f);
            Assert.Equal(PilotProxy.EjectionState.FreeFalling, pilot.EjectState);
            Time.timeScale = 1f;

            Player.RunSeconds(1.8f);
            Assert.Equal(PilotProxy.EjectionState.FreeFalling, pilot.EjectState);
            Player.RunSeconds(0.2f);
            // Free fall covers scaled time from about 1.1 to 2.9 seconds, and the chute stage has
            // begun by 3.1; at first only the folded chute shows.
            Assert.Equal(PilotProxy.EjectionState.OpenChute, pilot.EjectState);
            Assert.True(Shown(pilot, "ParachuteFolded"));
            Assert.False(Shown(pilot, "Parachute"));

            Player.RunSeconds(1.3f);
            Assert.False(chute.enabled);
            Player.RunSeconds(0.2f);
            // The open parachute and its collider appear between 4.4 and 4.6 seconds of scaled
            // time.
            Assert.True(Shown(pilot, "Parachute"));
            Assert.True(chute.enabled);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void APilotThatHitsTheGroundIsRemovedAndItsEjectionStops()
        {
            PilotProxy pilot = null;
            Player.RegisterScene("Field", () =>
            {
                var ground = new GameObject("Ground").AddComponent<BoxCollider>();
                ground.size = new Vector3(200f, 1f, 200f);
                // The box is 1 high and centred at -0.5, so its top is at 0; the pilot starts 1
                // above it and is thrown down at 40.
                ground.transform.position = new Vector3(0f, -0.5f, 0f);
                pilot = Pilot(new Vector3(0f, 1f, 0f));
            });
            Player.LoadFirstScene("Field");
            Player.Frame();

            pilot.Eject(new Vector3(0f, -40f, 0f)).Forget();
            Player.RunFrames(3);
            // Unity's == reports a destroyed object as null, but the C# reference still works, so
            // its state can be read below.
            Assert.True(pilot == null);

            Player.RunSeconds(5f);
            // An ejection still running would have left Powered after about a second, as the
            // previous test shows; still being Powered after five seconds shows the flow stopped
            // when the pilot was destroyed.
            Assert.Equal(PilotProxy.EjectionState.Powered, pilot.EjectState);
            Assert.Empty(exceptions);
        }
    }
}
