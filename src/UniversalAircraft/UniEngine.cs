/*
 * Models aircraft engines in two layers. UniEngine is built from engine data, creates one
 * UniEngineInstance per listed instance, forwards throttle, spool, player, difficulty and enabled
 * calls to every instance, and sums their thrust ratings. Each instance keeps target and true
 * throttle values: for player-owned engines UpdateEngine moves the true values toward the targets
 * over time, while for other engines UpdateThrottles sets them at once. UpdateEngineSpoolState
 * detects the enabled flag turning on, runs a spool-up during which thrust and fuel drain are
 * multiplied by 0, and thrust queries scale rated thrust by throttle, air density and that
 * multiplier.
 */
using Falcon.Constants;
using Falcon.Effects;
using System.Collections.Generic;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    public class UniEngineInstance
    {
        public string Name { get; private set; } = "";
        public string AudioEventName { get; private set; } = "";
        public bool IsOperational { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsRunning => IsOperational && IsEnabled && HasFuel; //returning false does not necessarily mean that a plane should not have a running engine, as it may be spooling to life or spooling down. This is when you should use, IsNotRunning
        public bool IsNotRunning => !IsOperational || !IsEnabled || !HasFuel;
        /// <summary>
        /// When false, IsRunning is false, SetIsEnabled can only disable the engine, and
        /// StartupEngine will not begin a spool-up.
        /// </summary>
        public bool HasFuel = true;

        public float MilThrust;
        public float ABThrust;
        public float XOffset;

        public float MilEfficiency = 3f;
        public float AfterburnEfficiency = 8f;
        public float DifficultyFuelDrainMultiplier = 1f;

        public float StartupTime = 6f;
        public float SpoolTime = 5f;
        public bool HasAfterburner = true;
        public float VTOLMaxAngle;

        //Runtime vars
        public bool IsSpooling;
        /// <summary>
        /// Spool-up progress from 0 to 1. It is reset to 0 on every spool update while the engine
        /// is disabled, climbs back to 1 during a spool-up, and is passed to the audio.
        /// </summary>
        public float StartupState = 1f;
        /// <summary>
        /// The true values drive thrust, effects and audio. The target values below are the last
        /// values requested through UpdateThrottles.
        /// </summary>
        float trueThrottle;
        float trueAfterburner;
        float targetThrottle;
        float targetAfterburner;
        private List<EngineFX> Effects = new List<EngineFX>();
        private List<Audio.JetEngineAudio> Audios = new List<Audio.JetEngineAudio>();
        /// <summary>
        /// Holds the enabled flag from the previous spool update, so a change between calls can be
        /// detected once.
        /// </summary>
        bool wasEngineEnabledLastFrame = true;
        /// <summary>
        /// Stays 0 while a spool-up is in progress and is 1 otherwise. It multiplies both thrust
        /// and fuel drain.
        /// </summary>
        private float spoolThrustMultiplier = 1f;
        /// <summary>
        /// Fraction of full throttle per second. A SpoolTime of 5 gives 0.2 per second, so 0 to 1
        /// takes 5 s; a SpoolTime of 0 or less gives 1000, which is effectively instant.
        /// </summary>
        private float ThrottleSpeed => SpoolTime > 0 ? 1 / SpoolTime : 1000;
        /// <summary>
        /// Chooses between smoothed throttles (player) and immediate throttles (everyone else) in
        /// UpdateEngine and UpdateThrottles.
        /// </summary>
        private bool isPlayerOwned;

        public UniEngineInstance(UniAircraftEngineProperties data, string instanceName, float xOffset)
        {
            Name = instanceName;
            AudioEventName = data.CockpitAudioEvent;
            XOffset = xOffset;
            MilThrust = data.MilThrust;
            ABThrust = data.ABThrust;
            HasAfterburner = data.HasAfterburner;

            VTOLMaxAngle = data.VTOLNozzleMax;

            StartupTime = data.StartupTime;
            SpoolTime = data.TimeToFullThrottle;

            MilEfficiency = data.FuelEfficiency;
            AfterburnEfficiency = data.FuelEfficiency;
        }

        public void UpdateEngine(float deltaTime)
        {
            // While spooling, both true values restart from 0 on each call, so a player-owned
            // engine only ever moves one step away from 0 until the spool-up ends.
            if (IsSpooling)
            {
                trueThrottle = 0;
                trueAfterburner = 0;
            }
            if (isPlayerOwned)
            {
                // Throttle falls at twice the rate it rises, and the afterburner moves at ten
                // times the base rate. For example, with SpoolTime 5 the throttle rises at 0.2/s,
                // falls at 0.4/s, and the afterburner moves at 2/s.
                var lerpRate = targetThrottle < trueThrottle ? ThrottleSpeed * 2 : ThrottleSpeed;
                trueThrottle = Mathf.MoveTowards(trueThrottle, targetThrottle, lerpRate * deltaTime);
                trueAfterburner = Mathf.MoveTowards(trueAfterburner, targetAfterburner, ThrottleSpeed * 10 * deltaTime);
            }
            // Effects and audio read the true values on every call, for player and non-player
            // engines alike.
            foreach (var fx in Effects)
            {
                fx.SetThrottle(trueThrottle);
                fx.SetAfterburner(trueAfterburner);
            }
            foreach (var a in Audios)
            {
                a.Throttle = trueThrottle;
                a.Afterburner = trueAfterburner;
                a.IsRunning = IsRunning;
                a.IsSpooling = IsSpooling;
                a.SpoolState = StartupState;
            }
        }

        public void UpdateEngineSpoolState(float deltaTime)
        {
            // A disabled engine has its progress held at 0, so any later start spools up from the
            // beginning.
            if (!IsEnabled)
            {
                StartupState = 0;
            }
            if (wasEngineEnabledLastFrame != IsEnabled)
            {
                //This is a new frame where the enabled setting was toggled
                if (IsEnabled)
                {
                    //New condition, this engine instance was just told to start
                    StartupEngine();
                }
                else if (!IsEnabled)
                {
                    //New condition, this engine instance was just told to shutdown
                    ShutdownEngine();
                }
            }
            // This has to be recorded after the comparison above. Updating it earlier would hide
            // the change, and StartupEngine or ShutdownEngine would never run.
            wasEngineEnabledLastFrame = IsEnabled;

            // A StartupEngine call made just above during this same call sets IsSpooling, so the
            // spool-up starts advancing on the frame the engine is enabled.
            if (!IsSpooling)
            {
                //Either this engine is running normally or ENG shutdown and the spool up sequence should be aborted
                IsSpooling = false;
                spoolThrustMultiplier = 1;
                return;
            }
            //Engine has a spool up check in progress
            var rate = StartupTime > 0 ? 1 / StartupTime : 1000;
            StartupState = Mathf.MoveTowards(StartupState, 1, rate * deltaTime);
            // On completion the effects are started once. spoolThrustMultiplier stays 0 for this
            // call and returns to 1 on the next call, through the not-spooling branch.
            if (StartupState > .9999f)
            {
                //Spin up complete
                StartupState = 1;
                IsSpooling = false;
                foreach (var fx in Effects)
                {
                    fx.Startup();
                }
            }
            else
            {
                spoolThrustMultiplier = 0;
            }
        }

        /// <summary>
        /// Effect entries whose AttachTo name is not in the dictionary are skipped. NozzleInterior
        /// is read with the indexer, so for every kept entry that name must exist. Each kept effect
        /// gets its own JetEngineAudio, which keeps Effects and Audios paired one to one.
        /// </summary>
        public void InitializeEffects(Dictionary<string, Transform> subpartsByName, List<EngineEffectProperties> effectProperties, string cockpitAudioEventName, string externalAudioEventName, string distantAudioEventName)
        {
            //Set up visual effects
            foreach (var effect in effectProperties)
            {
                var attachTo = effect.AttachTo;
                if (subpartsByName.ContainsKey(effect.AttachTo))
                {
                    var position = subpartsByName[attachTo];
                    // The effect is instantiated as a child of its attach transform, so it moves
                    // with that part.
                    var eng = UnityEngine.Object.Instantiate(Resources.Load<EngineFX>(effect.EffectPath), position);
                    eng.InitializeWithData(HasAfterburner, subpartsByName[effect.NozzleInterior], effect);
                    var audio = eng.gameObject.AddComponent<Audio.JetEngineAudio>();
                    audio.InitializeWithEventName(cockpitAudioEventName, externalAudioEventName, distantAudioEventName);
                    Audios.Add(audio);
                    Effects.Add(eng);
                }
            }
        }

        /// <summary>
        /// Uses the true (smoothed) throttle values, not the targets, so it reflects what the
        /// engine is actually producing.
        /// </summary>
        public float GetTrueThrust(float altitudeMeters)
        {
            return GetImmediateThrust(trueThrottle, trueAfterburner, altitudeMeters);
        }

        /// <summary>
        /// The tuple is named (afterburner, throttle), and it returns afterburner first.
        /// </summary>
        public (float afterburner, float throttle) GetTrueThrottles()
        {
            return (trueAfterburner, trueThrottle);
        }

        public float GetTrueThrottle()
        {
            return trueThrottle;
        }

        /// <summary>
        /// Worked example with afterburner, Mil 50, AB 80, throttle 0.7, afterburner 0.5: 50 ×
        /// Max(0.7, 1) + 30 × 0.5 = 65. Without afterburner, Mil 50, throttle 0.7: 50 × 0.7 = 35.
        /// Either result is then scaled by density and the spool multiplier.
        /// </summary>
        public float GetImmediateThrust(float throttle, float afterburnerThrottle, float altitudeMeters)
        {
            float thrust = 0;
            if (HasAfterburner && afterburnerThrottle > 0)
            {
                thrust = MilThrust * Mathf.Max(throttle, 1) + (ABThrust - MilThrust) * afterburnerThrottle;
            }
            else
            {
                thrust = MilThrust * Mathf.Max(throttle, afterburnerThrottle);
            }

            // Multiplied by the normalized air density that Atmosphere returns for this altitude.
            thrust *= Atmosphere.DensityAtAltitudeMetersNormalized(altitudeMeters);
            return thrust * spoolThrustMultiplier;
        }

        public float GetImmediateFuelDrainRate(float throttle, float afterburnerThrottle, float altitudeMeters)
        {
            // A stopped engine drains nothing, even though the thrust floor below would otherwise
            // apply.
            if (IsNotRunning) return 0;

            var thrust = GetImmediateThrust(throttle, afterburnerThrottle, altitudeMeters);
            thrust = Mathf.Max(thrust, MilThrust * .1f); //Never go below 10% of mil, simulating idle power stuff
            var efficiency = HasAfterburner && afterburnerThrottle > 0 ? AfterburnEfficiency : MilEfficiency;
            // Thrust divided by efficiency, times the constant, the spool multiplier and the
            // difficulty multiplier. For example, 65 / 3 × 0.000277778 ≈ 0.00602 at both
            // multipliers 1. While spooling, the drain is 0 because spoolThrustMultiplier is 0.
            var fuelDrain = thrust / efficiency * 0.000277778f * spoolThrustMultiplier * DifficultyFuelDrainMultiplier;

            // Clamps the result so that negative inputs or multipliers never produce a negative
            // drain.
            return Mathf.Max(fuelDrain, 0);
        }

        public void UpdateThrottles(float throttle, float afterburner)
        {
            // A stopped engine gets zero targets, and an engine without an afterburner always gets
            // a zero afterburner target. Non-player engines copy the targets straight into the
            // true values, so UpdateEngine's smoothing applies only to player engines.
            targetThrottle = IsRunning ? throttle : 0;
            targetAfterburner = IsRunning && HasAfterburner ? afterburner : 0;
            if (!isPlayerOwned)
            {
                trueThrottle = targetThrottle;
                trueAfterburner = targetAfterburner;
            }
        }

        /// <summary>
        /// Reaches only the audio components created so far. UniEngine runs InitializeEffects in
        /// its constructor, so any later call through UniEngine covers all of them.
        /// </summary>
        public void SetIsPlayer(bool isPlayer)
        {
            isPlayerOwned = isPlayer;
            foreach (var a in Audios)
            {
                a.IsPlayerOwned = isPlayer;
            }
        }

        /// <summary>
        /// Changes only IsRunning. Effects and throttles are left as they are until UpdateThrottles
        /// or the spool update runs.
        /// </summary>
        public void SetIsOperational(bool isOperational)
        {
            IsOperational = isOperational;
        }

        /// <summary>
        /// Without fuel the engine can only be disabled. The next UpdateEngineSpoolState call then
        /// sees whether the flag changed.
        /// </summary>
        public void SetIsEnabled(bool isEnabled)
        {
            if (HasFuel)
            {
                IsEnabled = isEnabled;
            }
            else
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs only when the spool update sees the enabled flag turn on. Without fuel, no spool-up
        /// begins.
        /// </summary>
        private void StartupEngine()
        {
            if (HasFuel)
            {
                IsSpooling = true;
            }
        }

        /// <summary>
        /// Only notifies the effects. Throttle targets fall to 0 through UpdateThrottles once
        /// IsRunning is false.
        /// </summary>
        private void ShutdownEngine()
        {
            foreach (var fx in Effects)
            {
                fx.Shutdown();
            }
        }
    }

    /// <summary>
    /// An array of engine instances, the aircraft should never reference <see cref="UniEngineInstance"/> directly, only through this
    /// </summary>
    public class UniEngine
    {
        public string Name { get; private set; } = "";
        /// <summary>
        /// One entry per instance in the engine data. Each entry shares the same ratings but has
        /// its own name, XOffset and effects.
        /// </summary>
        public List<UniEngineInstance> Instances;
        /// <summary>
        /// Last requested throttle and afterburner. SetEnabledForAllInstancesOfEngine re-applies
        /// these to every instance.
        /// </summary>
        public float Throttle;
        public float Afterburner;
        public bool HasAfterburner { get; private set; } = true;
        public float VTOLNozzleMax;

        public UniEngine(UniAircraftEngineProperties data, Dictionary<string, Transform> subpartsByName)
        {
            Name = data.Name;
            Instances = new List<UniEngineInstance>();
            VTOLNozzleMax = data.VTOLNozzleMax;
            HasAfterburner = data.HasAfterburner;
            // Effects are set up as each instance is built, which is before any SetIsPlayer call
            // can reach its audio.
            foreach (var instance in data.Instances)
            {
                var engineInstance = new UniEngineInstance(data, instance.Name, instance.XOffset);
                engineInstance.InitializeEffects(subpartsByName, instance.Effects, data.CockpitAudioEvent, data.ExternalAudioEvent, data.DistantAudioEvent);
                Instances.Add(engineInstance);
            }
        }

        /// <summary>
        /// Throttle smoothing and the spool update are separate passes, so the caller decides the
        /// order in which they run each frame.
        /// </summary>
        public void UpdateEngine( float deltaTime)
        {
            foreach (var engine in Instances)
            {
                engine.UpdateEngine(deltaTime);
            }
        }

        public void UpdateEngineSpooling(float deltaTime)
        {
            foreach (var engine in Instances)
            {
                engine.UpdateEngineSpoolState(deltaTime);
            }
        }

        public void SetIsPlayer(bool isPlayer)
        {
            foreach (var engine in Instances)
            {
                engine.SetIsPlayer(isPlayer);
            }
        }

        /// <summary>
        /// Returns true if at least one instance is running, and false when the list is empty.
        /// </summary>
        public bool IsAnyInstanceRunning()
        {
            foreach (var engine in Instances)
            {
                if (engine.IsRunning) return true;
            }
            return false;
        }

        public void UpdateThrottles(float throttle, float afterburner)
        {
            Throttle = throttle;
            Afterburner = afterburner;
            foreach (var engine in Instances)
            {
                engine.UpdateThrottles(throttle, afterburner);
            }
        }

        /// <summary>
        /// Sums the rated values whether or not an instance is running, and ignores altitude. For
        /// example, two instances of 50 give 100.
        /// </summary>
        public float GetMaxTotalMilThrust()
        {
            var thrust = 0f;
            foreach (var instance in Instances)
            {
                thrust += instance.MilThrust;
            }
            return thrust;
        }

        public float GetMaxTotalAfterburnerThrust()
        {
            var thrust = 0f;
            foreach (var instance in Instances)
            {
                thrust += instance.ABThrust;
            }
            return thrust;
        }

        /// <summary>
        /// Marks every instance not operational and zeroes its targets. Non-player engines drop to
        /// 0 at once, while player engines wind down through UpdateEngine. Effects are not shut
        /// down here.
        /// </summary>
        public void DestroyAllInstances()
        {
            foreach (var engine in Instances)
            {
                engine.SetIsOperational(false);
                engine.UpdateThrottles(0, 0);
            }
        }

        public void SetDifficultyMultiplier(float multiplier)
        {
            foreach (var instance in Instances)
            {
                instance.DifficultyFuelDrainMultiplier = multiplier;
            }
        }

        /// <summary>
        /// Re-applies the stored Throttle and Afterburner after changing the enabled flag, so the
        /// targets reflect the new state. A newly enabled engine with fuel counts as running at
        /// once, but it produces no thrust until its spool-up finishes.
        /// </summary>
        public void SetEnabledForAllInstancesOfEngine(bool enabled)
        {
            foreach (var e in Instances)
            {
                e.SetIsEnabled(enabled);
                e.UpdateThrottles(Throttle, Afterburner);
            }
        }
    }
}
