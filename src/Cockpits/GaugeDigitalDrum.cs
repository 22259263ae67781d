/*
 * Drives odometer-style digit drums, where each configured drum becomes a DigitDrum that turns its
 * model to show one decimal place of Value. Awake resolves each model, either assigned or found by
 * name under the cockpit root, and builds the DigitDrums. Update then passes Value and the frame
 * time to every drum. A DigitDrum extracts its digit, optionally holds it on whole numbers until
 * the last tenth before rolling over, maps 0 to 10 onto 0 to 360 degrees, optionally smooths the
 * angle through its spring, and applies it after the model's starting rotation.
 */
using System;
using System.Collections.Generic;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// For gauges where a value is shown on tumbling discs (e.g. an odometer), using  springs for useful feedback or discrete values for maximum simulation feedback.
    /// </summary>
    public class GaugeDigitalDrum : MonoBehaviour
    {
        /// <summary>
        /// The current value of this gauge.
        /// </summary>
        public float Value { get; set; }

        [Header("Auto find model")]
        [SerializeField]
        private Transform cockpitRoot;

        [SerializeField]
        private DrumInitialization[] drums = Array.Empty<DrumInitialization>();

        [Header("Rotation")]
        [SerializeField]
        private Vector3 axis = new Vector3(1f, 0f, 0f);

        [Header("Springiness")]
        [SerializeField]
        private bool useSpring = true;

        [SerializeField]
        private float spring = 500f;
        [SerializeField]
        private float damper = 50f;

        private List<DigitDrum> digitDrums = new List<DigitDrum>();

        private void Awake()
        {
            // This spring only supplies Spring and Damper values. Each DigitDrum builds its own
            // spring from them, so drums never share spring state.
            AngleSpring angleSpring = new AngleSpring(spring, damper);

            foreach (DrumInitialization drum in drums)
            {
                Transform model = drum.Model;
                if (drum.Model == null)
                {
                    model = cockpitRoot.Find(drum.ModelName);
                }

                // Passing a null spring turns smoothing off for that drum.
                DigitDrum digitDrum = new DigitDrum(drum.Place, model, drum.useDiscreteValues, axis, useSpring ? angleSpring : null);

                digitDrums.Add(digitDrum);
            }
        }

        private void Update()
        {
            foreach (DigitDrum drum in digitDrums)
            {
                drum.Update(Value, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Represents an individual disc in a drum.
    /// </summary>
    public class DigitDrum
    {
        /// <summary>
        /// The place each disc represents.
        /// </summary>
        public enum Place
        {
            Tenths,
            Ones,
            Tens,
            Hundreds,
            Thousands,
            TensOfThousands,
            HundredsOfThousands
        }

        private Transform model;

        private bool useSpring;
        private AngleSpring spring;

        private Place place = Place.Ones;

        private bool useDiscreteValues = true;
        private Vector3 axis = new Vector3(1f, 0f, 0f);

        private Quaternion startRotation = Quaternion.identity;

        public DigitDrum(Place place, Transform model, bool useDiscreteValues, Vector3 axis, AngleSpring spring)
        {
            this.place = place;
            this.model = model;
            useSpring = spring != null;
            if (useSpring)
            {
                this.spring = new AngleSpring(spring.Spring, spring.Damper);
            }

            this.axis = axis;
            this.useDiscreteValues = useDiscreteValues;
            // The rest pose is read at construction, so a model that cannot be resolved fails
            // here.
            startRotation = model.localRotation;
        }

        public void Update(float value, float deltaTime)
        {
            if (GamePause.IsPaused)
            {
                return;
            }

            if (deltaTime < Mathf.Epsilon)
            {
                return;
            }

            // Scales the value to its place, then drops whole tens. For Tens, 347 becomes 34.7 and
            // then 4.7.
            float placeValue = ConvertToDrumValue(value, place);

            while (placeValue >= 10f)
            {
                placeValue -= 10f;
            }

            if (useDiscreteValues)
            {
                // Freeze drums 1 of 2 ways

                // Freeze a drum from 0-9.9
                if (placeValue < 9.9f)
                {
                    placeValue = Mathf.Floor(placeValue);
                }
                // Freezing drums on their way to 10. Mathf.Floor should round placeValue back down to its original value.
                // Lerp is used to ensure a smooth transition.
                else
                {
                    // For example, 9.95 gives 0.5 here, so the drum shows 9.5, halfway through its
                    // roll from 9 to 10.
                    float lerpAmount = Mathf.InverseLerp(9.9f, 10f, placeValue);
                    placeValue = Mathf.Floor(placeValue) + lerpAmount;
                }
            }

            // 0 to 10 maps linearly onto 0 to 360 degrees, so a digit of 4 gives 144 degrees.
            float rotation = Mathf.Lerp(0f, 360f, placeValue / 10f);

            if (useSpring)
            {
                rotation = spring.Update(rotation, deltaTime);
            }

            Quaternion orientation = Quaternion.AngleAxis(rotation, axis);
            model.localRotation = startRotation * orientation;
        }

        /// <summary>
        /// Tenths multiplies by 10 so that the first decimal becomes the digit: 12.34 gives 123.4,
        /// which wraps to 3.4. Any unlisted place returns 1.
        /// </summary>
        private static float ConvertToDrumValue(float value, Place place)
        {
            switch (place)
            {
                case Place.Tenths:
                    return value * 10f;
                case Place.Ones:
                    return value / 1f;
                case Place.Tens:
                    return value / 10f;
                case Place.Hundreds:
                    return value / 100f;
                case Place.Thousands:
                    return value / 1000f;
                case Place.TensOfThousands:
                    return value / 10000f;
                case Place.HundredsOfThousands:
                    return value / 100000f;
                default:
                    return 1f;
            }
        }
    }
}
