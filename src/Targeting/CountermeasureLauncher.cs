/*
 * Spawns flare and chaff objects for one aircraft and lets flares decoy missiles.
 * InitializeLauncher copies in the settings, and the hardpoints are passed in separately. For
 * continuous launching the owner must call Update every frame. Each launch inherits the aircraft's
 * rigidbody velocity, cycles through the hardpoints, spends one round and records its time. A
 * flare launch also adds saturation to eligible launched missiles.
 */
using System.Collections.Generic;
using Falcon.Stores;
using Falcon.UniversalAircraft;
using Falcon.World;
using UnityEngine;

namespace Falcon.Targeting
{
	/// <summary>
	/// Plain settings that InitializeLauncher copies into a launcher; Flares and Chaff become the
	/// maximum ammo counts.
	/// </summary>
	public class CountermeasureLauncherData
	{
        public int Flares = 60;
        public int Chaff = 60;
        public float FireDelay = 0.2f;
        public float LaunchSpeed = 30;
        public float FlareEffectiveness = 0.1f;
        public List<string> FlareHardpoints = new();
        public List<string> ChaffHardpoints = new();
    }

	public class CountermeasureLauncher
	{
		private List<Transform> flareHardpoints = new();
		private List<Transform> chaffHardpoints = new();
        public bool IsFlareContinouslyLaunching = false;
		public bool IsChaffContinouslyLaunching = false;

        public UniAircraft Ownship;

		private Flare flarePrefab;
		private Chaff chaffPrefab;

		private int flareIndex = 0;
		private int chaffIndex = 0;

		public float FireDelay = 0.2f;
        public float FlareEffectiveness = 0.1f;
        public float LaunchSpeed = 30;


        public int FlareMaxAmmo = 60;
        public int ChaffMaxAmmo = 60;

        private int flareAmmo = 60;
        private int chaffAmmo = 60;

        /// <summary>
        /// Stamped with Time.time when the launcher is constructed, so the first continuous round
        /// comes no sooner than FireDelay after construction.
        /// </summary>
        float lastFlareLaunchTime = Time.time;
		float lastChaffLaunchTime = Time.time;

		public CountermeasureLauncher(UniAircraft ownship)
		{
			Ownship = ownship;

            flarePrefab = Resources.Load<Flare>("Countermeasures/CMFlare");
            chaffPrefab = Resources.Load<Chaff>("Countermeasures/CMChaff");
		}

		public void Reload()
		{
			flareAmmo = FlareMaxAmmo;
			chaffAmmo = ChaffMaxAmmo;
		}

		public void InitializeLauncher(CountermeasureLauncherData data)
		{
            LaunchSpeed = data.LaunchSpeed;
            FlareMaxAmmo = data.Flares;
            ChaffMaxAmmo = data.Chaff;
            FireDelay = data.FireDelay;
            FlareEffectiveness = data.FlareEffectiveness;


            Reload();
		}

		public void InitializeHardpointsFlare(List<Transform> flareHardpoints)
		{
			this.flareHardpoints.Clear();
			this.flareHardpoints.AddRange(flareHardpoints);
			// Resetting to zero keeps the round-robin index valid for the new list size.
			flareIndex = 0;
		}

		public void InitializeHardpointsChaff(List<Transform> chaffHardpoints)
		{
			this.chaffHardpoints.Clear();
			this.chaffHardpoints.AddRange(chaffHardpoints);
			chaffIndex = 0;
		}

		public void Update()
		{
			if (IsFlareContinouslyLaunching == true)
			{
				// Elapsed time is checked once per call, so at most one round of each type fires
				// per frame; with FireDelay 0.2 s and 60 fps that is about every 12 frames.
				if (Time.time - lastFlareLaunchTime >= FireDelay)
				{
					FireFlare();
				}
			}

			if (IsChaffContinouslyLaunching == true)
			{
				if (Time.time - lastChaffLaunchTime >= FireDelay)
				{
					FireChaff();
				}
			}
		}

		public void FireChaffFlare()
		{
			FireFlare();
			FireChaff();
		}

        public void FireFlare()
		{
			// With no aircraft or no flares left, the call does nothing, and the launch time is
			// not updated either.
			if (Ownship == null || flareAmmo <= 0)
			{
				return;
			}

			Vector3 launcherVelocity = Ownship.Rigidbody.velocity;

			Flare flare = GameObject.Instantiate(flarePrefab);
			flare.name = flarePrefab.name;

			if (flareHardpoints.Count > 0)
			{
                flare.transform.position = flareHardpoints[flareIndex].position;

                Vector3 flareVelocity = launcherVelocity + (flareHardpoints[flareIndex].forward * LaunchSpeed);
				flare.FireFlare(flareVelocity);

				// Round-robin advance: with three hardpoints, launches go 0, 1, 2, 0 and so on.
				flareIndex = (flareIndex + 1) % flareHardpoints.Count;
			}
			else
			{
                flare.transform.position = Ownship.transform.position;

                // With no hardpoints, the flare starts at the aircraft origin and is pushed along
                // the aircraft's negative up axis.
                Vector3 flareVelocity = launcherVelocity - (Ownship.transform.up * LaunchSpeed);
				flare.FireFlare(flareVelocity);
			}

			// A missile gets saturation only if it is not already spoofed, its seeker target
			// equals Ownship.Target, it lies within 3704 m of the aircraft, and its seeker can see
			// this flare.
			foreach (var missile in Munition.LaunchedMissiles)
			{
				if (missile.Seeker.IsSpoofed == false && missile.Seeker.Target == Ownship.Target)
				{
					if (Vector3.Distance(Ownship.transform.position, missile.transform.position) <= 3704f)
					{
						if (missile.Seeker.GetIsCountermeasureVisibleToSeeker(flare))
						{
							float ownshipTargetSignature = missile.Seeker.GetTargetSignature(Ownship.Target);
							// A stronger target signature dilutes the flare: effectiveness 0.1
							// against signature 0.5 gives 0.2, and against signature 2 gives 0.05.
							float flareStrengh = FlareEffectiveness / ownshipTargetSignature;

							missile.Seeker.AddFlareSaturation(flare, flareStrengh);
						}
					}
				}
			}

			lastFlareLaunchTime = Time.time;
            flareAmmo--;
        }

        public void FireChaff()
		{
			if (Ownship == null || chaffAmmo <= 0)
			{
				return;
			}

			Vector3 launcherVelocity = Ownship.Rigidbody.velocity;

			Chaff chaff = GameObject.Instantiate(chaffPrefab);
			chaff.name = chaffPrefab.name;

            if (chaffHardpoints.Count > 0)
			{
                chaff.transform.position = chaffHardpoints[chaffIndex].position;

                Vector3 chaffVelocity = launcherVelocity + (chaffHardpoints[chaffIndex].forward * LaunchSpeed);
				chaff.FireChaff(chaffVelocity);

				chaffIndex = (chaffIndex + 1) % chaffHardpoints.Count;
			}
			else
			{
                chaff.transform.position = Ownship.transform.position;

                // Same fallback as for flares. Chaff changes no missile state in this method.
                Vector3 chaffVelocity = launcherVelocity - (Ownship.transform.up * LaunchSpeed);
				chaff.FireChaff(chaffVelocity);
			}

			lastChaffLaunchTime = Time.time;
			chaffAmmo--;
		}
	}
}
