using System;
using System.Collections.Generic;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Targeting;
using Falcon.Utilities;
using Falcon.Vehicles;
using Falcon.Weapons;
using Falcon.World;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Falcon.Tests
{
    // The game's own controllers, solvers and world services that flight, AI and turrets rest on.
    public class OwnClassesTests
    {
        static void AssertNear(Vector3 expected, Vector3 actual, float tolerance, string what)
        {
            float distance = Vector3.Distance(expected, actual);
            Assert.True(distance <= tolerance, $"{what}: {actual} is {distance} from {expected}");
        }

        // The autopilot's throttle channel holds a speed against drag; the integral takes out the
        // steady error that the proportional part alone leaves.
        [Fact]
        public void ThrottlePidSettlesOnTheTargetSpeed()
        {
            Player.Reset();
            PIDValues values = ScriptableObject.CreateInstance<PIDValues>();
            values.throttleP = 0.05f;
            values.throttleI = 0.02f;
            values.throttleD = 0.01f;
            FlightPIDs pids = new FlightPIDs(values);

            const float dt = 0.02f;
            float speed = 150f;
            for (float t = 0f; t < 120f; t += dt)
            {
                float throttle = Mathf.Clamp01(pids.UpdateThrottle(300f, speed, dt));
                speed += (40f * throttle - 0.1f * speed) * dt;
            }

            Assert.InRange(speed, 299f, 301f);
        }

        // A round fired at the lead point meets a crossing target, with and without gravity on
        // the round (aircraft guns and flak turrets).
        [Fact]
        public void GunLeadMeetsACrossingTarget()
        {
            Player.Reset();
            Vector3 firePosition = new Vector3(0f, 1000f, 0f);
            Vector3 shooterVelocity = new Vector3(0f, 0f, 150f);
            Vector3 targetPosition = new Vector3(-300f, 1100f, 1200f);
            Vector3 targetVelocity = new Vector3(220f, 0f, 40f);
            const float muzzleVelocity = 1000f;

            Vector3 lead = GunCalculator.ComputeGunLead(targetPosition, targetVelocity, firePosition, shooterVelocity, muzzleVelocity);
            Vector3 roundVelocity = shooterVelocity + (lead - firePosition).normalized * muzzleVelocity;
            Assert.True(ClosestApproach(firePosition, roundVelocity, Vector3.zero, targetPosition, targetVelocity) < 0.5f);
            // Aiming straight at the target misses it by tens of metres.
            Vector3 straight = shooterVelocity + (targetPosition - firePosition).normalized * muzzleVelocity;
            Assert.True(ClosestApproach(firePosition, straight, Vector3.zero, targetPosition, targetVelocity) > 50f);

            Vector3 gravity = new Vector3(0f, -9.81f, 0f);
            bool solved = GunCalculator.GetTargetLeadingVelocityQuadratic(new GunCalculator.LaunchParams()
            {
                distance = Vector3.Distance(firePosition, targetPosition),
                iterations = 10,
                launcherVelocity = Vector3.zero,
                launchPosition = firePosition,
                projectileAcceleration = gravity,
                projectileSpeed = 600f,
                targetAcceleration = Vector3.zero,
                targetPosition = targetPosition,
                targetVelocity = targetVelocity
            }, out Vector3 solution);
            Assert.True(solved);
            Assert.True(ClosestApproach(firePosition, solution.normalized * 600f, gravity, targetPosition, targetVelocity) < 1f);

            // Rounds slower than a receding target find no intercept.
            Assert.False(GunCalculator.GetTargetLeadingVelocityQuadratic(new GunCalculator.LaunchParams()
            {
                distance = 1000f, iterations = 5, launchPosition = Vector3.zero, projectileSpeed = 100f,
                targetPosition = new Vector3(0f, 0f, 1000f), targetVelocity = new Vector3(0f, 0f, 300f)
            }, out _));
        }

        static float ClosestApproach(Vector3 origin, Vector3 velocity, Vector3 acceleration, Vector3 target, Vector3 targetVelocity)
        {
            float closest = float.MaxValue;
            for (float t = 0f; t < 5f; t += 0.0005f)
            {
                Vector3 round = origin + velocity * t + acceleration * (0.5f * t * t);
                closest = Mathf.Min(closest, Vector3.Distance(round, target + targetVelocity * t));
            }
            return closest;
        }

        // A turret turns onto its aim point at its motion speeds, reports aimed only when the
        // barrels point there (which gates firing), stops at its traverse limit and returns to
        // rest when idle.
        [Fact]
        public void TurretTurnsOntoItsAimWithinItsLimits()
        {
            Player.Reset();
            TurretAim aim = null;
            GameObject model = null;
            Player.RegisterScene("Range", () =>
            {
                GameObject vehicle = new GameObject("Vehicle");
                model = new GameObject("Model");
                model.transform.SetParent(vehicle.transform);
                Transform turretBase = new GameObject("TurretBase").transform;
                turretBase.SetParent(model.transform);
                turretBase.localPosition = new Vector3(0f, 2f, 0f);
                Transform barrels = new GameObject("Barrels").transform;
                barrels.SetParent(turretBase);
                barrels.localPosition = new Vector3(0f, 0.5f, 1f);
                aim = new GameObject("Turret").AddComponent<TurretAim>();
                aim.transform.SetParent(vehicle.transform);
                vehicle.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            });
            Player.LoadFirstScene("Range");
            VehicleTurretData data = new VehicleTurretData();
            data.Model.TurretBase = "TurretBase";
            data.Model.Barrels = "Barrels";
            data.Motion = new VehicleTurretMotionData { IsTraverseLimited = true, LeftLimit = 90f, RightLimit = 90f, TraverseSpeed = 45f, ElevationSpeed = 20f, Elevation = 60f, Depression = 5f };
            aim.Initialize(data, model);
            Assert.Same(model.transform.Find("TurretBase/Barrels"), aim.Barrels);

            // 60 degrees right of the vehicle's nose and 20 degrees up: under 2 s of traverse.
            Vector3 pivot = aim.Barrels.position;
            Vector3 target = pivot + Quaternion.Euler(-20f, 90f + 60f, 0f) * Vector3.forward * 800f;
            aim.AimPosition = target;
            aim.IsIdle = false;
            Player.RunSeconds(0.5f);
            Assert.False(aim.IsAimed);
            Assert.True(Player.RunUntil(() => aim.IsAimed, 2f));
            Assert.True(Vector3.Angle(aim.Barrels.forward, target - aim.Barrels.position) < 2f);

            // 150 degrees right is past the 90 degree limit: the turret stops there and never aims.
            aim.AimPosition = aim.Barrels.position + Quaternion.Euler(0f, 90f + 150f, 0f) * Vector3.forward * 800f;
            Player.RunSeconds(6f);
            Assert.False(aim.IsAimed);
            Assert.Equal(90f, Vector3.Angle(aim.Barrels.forward, Quaternion.Euler(0f, 90f, 0f) * Vector3.forward), 1);

            aim.IsIdle = true;
            Player.RunSeconds(5f);
            Assert.True(Vector3.Angle(aim.Barrels.forward, Quaternion.Euler(0f, 90f, 0f) * Vector3.forward) < 0.1f);
        }

        // An aircraft gun set up as UniAircraft does it fires its data's rate while the trigger
        // is held and stops when the ammo runs out; every round flies out through the aircraft's
        // own collider and lands on the wall ahead as damage from this gun and this aircraft.
        [Fact]
        public void GunFiresAtItsDataRateUntilItsAmmoRunsOut()
        {
            Player.Reset();
            Player.RegisterResource("Aircraft/_AircraftGun", () => new GameObject("_AircraftGun").AddComponent<Gun>());
            Gun gun = null;
            Transform barrel = null;
            Target owner = null;
            Damageable wall = null;
            Player.RegisterScene("Range", () =>
            {
                GameObject aircraft = new GameObject("Aircraft");
                aircraft.layer = LayerIDs.Aircraft.ID;
                aircraft.AddComponent<Rigidbody>().isKinematic = true;
                aircraft.AddComponent<BoxCollider>().size = new Vector3(10f, 3f, 20f);
                owner = aircraft.AddComponent<Target>();
                barrel = new GameObject("GunBarrel00").transform;
                barrel.SetParent(aircraft.transform);
                barrel.localPosition = new Vector3(1f, 0f, 4f);
                gun = UnityEngine.Object.Instantiate(Resources.Load<Gun>("Aircraft/_AircraftGun"), aircraft.transform);

                GameObject target = new GameObject("Wall");
                target.layer = LayerIDs.Hitbox.ID;
                target.transform.position = new Vector3(0f, 0f, 600f);
                target.AddComponent<BoxCollider>().size = new Vector3(60f, 60f, 2f);
                wall = target.AddComponent<Damageable>();
            });
            Player.LoadFirstScene("Range");
            wall.MaxHitpoints = 1000000;

            GunData data = GunLoader.GunData["GAU12"];
            gun.InitializeFixedGun(data, new List<Transform> { barrel }, 0f);
            int fired = 0;
            var hits = new List<DamageSource>();
            gun.OnFired.AddListener(() => fired++);
            wall.OnDamaged.AddListener(hits.Add);

            gun.IsFiring = true;
            Player.RunSeconds(2f);
            // One round per FireDelay (0.0167 s, drawn within 10 % each time): more than one
            // round in some physics steps.
            Assert.InRange(fired, 108, 134);
            Assert.Equal(data.AmmoCount - fired, gun.AmmoCount);

            Assert.True(Player.RunUntil(() => !gun.HasAmmo, 15f));
            Player.RunSeconds(1f);
            Assert.Equal(data.AmmoCount, fired);
            Assert.Equal(0, gun.AmmoCount);
            Assert.Equal(fired, hits.Count);
            Assert.All(hits, hit => Assert.Equal("GAU12", hit.Weapon));
            Assert.All(hits, hit => Assert.Same(owner, hit.SourceTarget));
            Assert.Equal(1000000 - hits.Count * hits[0].Damage, wall.HitPoints);

            gun.ReloadAmmo();
            Assert.Equal(data.AmmoCount, gun.AmmoCount);
        }

        // The time-of-day presets set the sun: the scene's directional light points straight down
        // at noon and 45 degrees down in the morning; Timescale runs the hours with game time and
        // the sun goes out after sunset.
        [Fact]
        public void TimeOfDayPresetsTurnTheSun()
        {
            Player.Reset();
            Falcon.World.Environment environment = null;
            Light sun = null;
            Player.RegisterScene("Sky", () =>
            {
                sun = new GameObject("Sun").AddComponent<Light>();
                sun.type = LightType.Directional;
                environment = new GameObject("Environment").AddComponent<Falcon.World.Environment>();
            });
            Player.LoadFirstScene("Sky");
            environment.Timescale = 0;
            Player.Frame();

            environment.SetTimeOfDayPreset(TimeOfDay.Noon);
            Assert.True(Vector3.Angle(sun.transform.forward, Vector3.down) < 0.01f);
            environment.SetTimeOfDayPreset(TimeOfDay.Morning);
            Assert.Equal(45f, Vector3.Angle(sun.transform.forward, Vector3.down), 2);
            Player.RunSeconds(1f);
            Assert.Equal(45f, Vector3.Angle(sun.transform.forward, Vector3.down), 2);

            // An hour of the day per second of game time: three seconds after 9 it is noon.
            environment.Timescale = 3600f;
            Player.RunSeconds(3f);
            Assert.True(Vector3.Angle(sun.transform.forward, Vector3.down) < 1f);
            Assert.True(sun.enabled);
            Player.RunSeconds(7f);
            Assert.False(sun.enabled);
        }

        // Far from the origin the world is moved back under the reference object: every world
        // position (Unity position plus TotalOffset) stays, cached positions follow through the
        // event, and ResetOrigin puts Unity and world space back together.
        [Fact]
        public void OriginShiftKeepsWorldPositions()
        {
            Player.Reset();
            FloatingOrigin origin = null;
            Transform aircraft = null, hangar = null, door = null;
            Player.RegisterScene("World", () =>
            {
                origin = new GameObject("FloatingOrigin").AddComponent<FloatingOrigin>();
                aircraft = new GameObject("Aircraft").transform;
                hangar = new GameObject("Hangar").transform;
                door = new GameObject("Door").transform;
                door.SetParent(hangar);
            });
            Player.LoadFirstScene("World");
            origin.ResetOrigin();

            aircraft.position = new Vector3(10f, 500f, -20f);
            hangar.position = new Vector3(300f, 0f, 800f);
            door.localPosition = new Vector3(0f, 0f, 12f);
            origin.ReferenceObject = aircraft;
            Player.Frame();
            Assert.Equal(Vector3.zero, FloatingOrigin.TotalOffset);

            aircraft.position = new Vector3(60000f, 3000f, -45000f);
            Vector3 aircraftWorld = aircraft.position.ToWorldSpace();
            Vector3 hangarWorld = hangar.position.ToWorldSpace();
            Vector3 doorWorld = door.position.ToWorldSpace();
            Vector3 cached = hangar.position;
            Action<Vector3> follow = offset => cached += offset;
            FloatingOrigin.OnOriginShiftFinished += follow;
            try
            {
                Player.Frame();

                Assert.True(aircraft.position.magnitude < 1f);
                Assert.NotEqual(Vector3.zero, FloatingOrigin.TotalOffset);
                AssertNear(aircraftWorld, aircraft.position + FloatingOrigin.TotalOffset, 0.01f, "aircraft");
                AssertNear(hangarWorld, hangar.position + FloatingOrigin.TotalOffset, 0.01f, "hangar");
                AssertNear(doorWorld, door.position.ToWorldSpace(), 0.01f, "door");
                AssertNear(hangar.position, cached, 0.01f, "cached position");

                origin.ReferenceObject = null;
                origin.ResetOrigin();
                Assert.Equal(Vector3.zero, FloatingOrigin.TotalOffset);
                AssertNear(hangarWorld, hangar.position, 0.01f, "hangar after reset");
                AssertNear(hangar.position, cached, 0.01f, "cached position after reset");
            }
            finally
            {
                FloatingOrigin.OnOriginShiftFinished -= follow;
            }
        }
    }
}
