/*
 * Drives a full-screen blackout/redout post-processing look and an FMOD global parameter from the
 * player pilot's G-effect levels. Every frame, Update reads Blackout and Redout from the player's
 * pilot, or uses zero when there is no player. It calls UpdateEffect only when a value differs
 * from the last one applied. UpdateEffect maps both values through curves into the volume
 * profile's Vignette and ColorAdjustments overrides, then pushes the sound parameter. OnEnable
 * resolves the parameter ID before its first use, and OnDisable sets the parameter back to zero.
 */
using Falcon.Audio;
using Falcon.UniversalAircraft;
using FMODUnity;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Falcon.Game2.Cameras
{
    public class GEffectVisual : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private Volume BlackoutVolume;

        [ParamRef]
        public string blackoutIDName;

        [Header("Input")]
        [Range(0, 1)]
        public float Blackout;
        [Range(0, 1)]
        public float Redout;

        [Header("Coloring")]
        public AnimationCurve VignetteIntensity = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public AnimationCurve Saturation = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, -80));
        public AnimationCurve Exposure = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, -8));
        public Gradient RedoutColor = new Gradient();

        private FMOD.Studio.PARAMETER_ID blackoutSoundID;
        float lastBlackout;
        float lastRedout;

        private void OnEnable()
        {
            // Resolving the ID first is needed because UpdateBlackoutAudio, called just below,
            // writes through it.
            blackoutSoundID = FMODGlobalParameters.GetParameterIDFromName(blackoutIDName);

            UpdateBlackoutAudio();

            UpdateEffect();
        }


        private void OnDisable()
        {
            ResetBlackoutAudio();
        }


        private void Start()
        {
            UpdateEffect();
        }


        private void Update()
        {
            if (UniAircraft.Player != null)
            {
                Blackout = UniAircraft.Player.UniPilot.Blackout;
                Redout = UniAircraft.Player.UniPilot.Redout;
            }
            else
            {
                // With no player the effect goes to zero at once, with no fade.
                Blackout = 0;
                Redout = 0;
            }

            // Values set in the Inspector are overwritten above each frame. This exact comparison
            // skips profile writes and audio updates when nothing changed.
            if (lastBlackout != Blackout || lastRedout != Redout)
            {
                UpdateEffect();
            }
        }

        private void UpdateEffect()
        {
            VolumeProfile VP = BlackoutVolume.profile;

            // Vignette
            Vignette vignette;
            // Assumes the profile already holds a Vignette override.
            VP.TryGet(out vignette);
            // Redout feeds the curve at half strength. With the default curve, Redout 1 and
            // Blackout 0 give 0 + 0.5 = 0.5.
            vignette.intensity.value = VignetteIntensity.Evaluate(Blackout) + VignetteIntensity.Evaluate(Redout * 0.5f);

            // Color adjustments
            ColorAdjustments colorAdjustments;
            VP.TryGet(out colorAdjustments);
            // With the default curves, Blackout 1 gives saturation -80 and exposure -8, while
            // Redout 1 alone gives -40 and -4.
            colorAdjustments.saturation.value = Saturation.Evaluate(Blackout) + Saturation.Evaluate(Redout * 0.5f);
            colorAdjustments.postExposure.value = Exposure.Evaluate(Blackout) + Exposure.Evaluate(Redout * 0.5f);
            // The redout tint uses the full Redout value, not the halved one.
            colorAdjustments.colorFilter.value = RedoutColor.Evaluate(Redout);

            //Set new volume profile to update
            BlackoutVolume.profile = VP;

            UpdateBlackoutAudio();

            // Storing the applied values lets Update's change check compare against what is
            // actually on screen.
            lastBlackout = Blackout;
            lastRedout = Redout;
        }

        private void ResetBlackoutAudio()
        {
            FMODGlobalParameters.SetParameterValue(blackoutSoundID, 0);
        }


        private void UpdateBlackoutAudio()
        {
            // The sound follows the stronger effect. For example, Blackout 0.3 and Redout 0.6 send
            // 0.6.
            FMODGlobalParameters.SetParameterValue(blackoutSoundID, Mathf.Max(Blackout, Redout));
        }
    }
}
