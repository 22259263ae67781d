/*
 * Models one rocket motor stage as a timer-driven state machine. Prime starts the ignition delay,
 * or fires at once when there is none. Each Update advances the delay and then the burn, holding
 * Thrust at the stage value until the duration runs out. At burnout it stops the exhaust and the
 * sound loop and, if a Discard transform was given, throws it off as tumbling debris. The caller
 * must call Update every step and Destroy when the munition is removed.
 */
using Falcon.Effects;
using UnityEngine;
using Falcon.Constants;

namespace Falcon.Stores
{
    public class Motor
    {
        public MissileMotorFX MotorFX;
        public Transform Discard;
        public MotorStageProperties StageProperties;
        
        private FMODUnity.StudioEventEmitter loopEmitter;
        private FMODUnity.StudioEventEmitter stageEmitter;
        
        public float Thrust { get; private set; }
        public float TimeSinceFired { get; private set; }
        public float TimeSincePrimed { get; private set; }
        /// <summary>
        /// Both countdowns go negative once passed, and Update tests them against zero.
        /// </summary>
        public float TimeUntilFire => StageProperties.Delay - TimeSincePrimed;
        public float TimeUntilBurnout => StageProperties.Duration - TimeSinceFired;

        public bool IsPrimed { get; private set; }
        public bool IsFired { get; private set; }
        public bool IsBurnedOut { get; private set; }

        public Motor(MotorStageProperties stageProperties, Transform fxParent, Transform discard)
        {
            StageProperties = stageProperties;
            Discard = discard;
            // Creates the exhaust effect and two sound emitters on fxParent. Both emitters stop
            // when that object is destroyed.
            MotorFX = Object.Instantiate(Resources.Load<MissileMotorFX>(StageProperties.FXName), fxParent);
            loopEmitter = fxParent.gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
            loopEmitter.Event = stageProperties.LoopSound;
            loopEmitter.StopEvent = FMODUnity.EmitterGameEvent.ObjectDestroy;
            stageEmitter = fxParent.gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
            stageEmitter.Event = stageProperties.DiscardSound;
            stageEmitter.StopEvent = FMODUnity.EmitterGameEvent.ObjectDestroy;
        }

        public void Update(float deltaTime, Vector3 ownVelocity)
        {
            if (IsPrimed)
            {
                TimeSincePrimed += deltaTime;
                // Example: with Delay 0.5, Update(0.6) fires in this call, and the burn block
                // below also adds 0.6 s to TimeSinceFired in the same call.
                if (TimeUntilFire <= 0f)
                {
                    IsPrimed = false;
                    Fire();
                }
            }

            if (IsFired && !IsBurnedOut)
            {
                TimeSinceFired += deltaTime;
                // Stage thrust is given in kilonewtons and is reassigned on each burning step.
                Thrust = StageProperties.Thrust * Units.KiloNewtonsToNewtons;

                if (TimeUntilBurnout <= 0f)
                {
                    IsBurnedOut = true;
                    Thrust = 0f;
                    // The loop sound's Finished parameter is 0 while burning and 1 after burnout.
                    loopEmitter.SetParameter("Finished", 1);
                    MotorFX.Stop();
                    if (Discard != null) DiscardStage(ownVelocity);
                }
            }
        }

        public void Prime()
        {
            if (StageProperties.Delay <= 0f)
            {
                Fire();  
                return; 
            }
            IsPrimed = true;
        }

        public void Fire()
        {
            IsFired = true;
            MotorFX.Fire();
            loopEmitter.SetParameter("Finished", 0);
            loopEmitter.Play();
        }

        public void Destroy()
        {
            if (MotorFX != null) MotorFX.DetachAndDestroy();
            loopEmitter.Stop();
            stageEmitter.Stop();
        }

        private void DiscardStage(Vector3 velocity)
        {
            // The stage gets its local scale reset to one and a 10 kg body carrying the munition's
            // velocity. It spins randomly at 5 rad/s and gets a 0.5 m sphere collider. Inertia is
            // recomputed after the collider is added, and the debris is destroyed 30 seconds
            // later.
            Discard.SetParent(null);
            MotorFX.DetachAndDestroy();
            Discard.localScale = Vector3.one;
            Rigidbody debrisBody = Discard.gameObject.AddComponent<Rigidbody>();
            debrisBody.mass = 10f;
            debrisBody.velocity = velocity;
            debrisBody.angularVelocity = Random.onUnitSphere * 5f;
            debrisBody.useGravity = true;
            debrisBody.drag = 0.1f;
            Discard.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
            debrisBody.ResetInertiaTensor();
            Object.Instantiate(Resources.Load<ParticleSystem>("Effects/Wreck/DiscardedStage"), Discard).Play();
            stageEmitter.Play();
            Object.Destroy(Discard.gameObject, 30f);
        }
    }
}
