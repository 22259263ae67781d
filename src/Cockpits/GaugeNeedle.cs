/*
 * Turns a gauge needle to show Value. Each frame that is not paused and has nonzero time, the
 * value goes through an animation curve to give degrees, is optionally smoothed by an angle
 * spring, and is applied about one axis after the needle's starting local rotation. The needle is
 * assigned or found by name under the cockpit root in Awake. Awake also builds the spring, limited
 * to a minimum and maximum angle when clamping is on.
 */
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// Used for speedometers, altimeters, RPM, and any other gauge which uses tradiational radial movement.
    /// </summary>
    public class GaugeNeedle : MonoBehaviour
    {
        /// <summary>
        /// The value this gauge should read and display.
        /// </summary>
        public float Value { get; set; }

        [Header("Auto find model")]
        [SerializeField]
        private Transform cockpitRoot;

        [SerializeField]
        private string modelName = "";

        [Header("Manually assign model")]
        [SerializeField]
        private Transform needle;

        [Header("Rotation")]
        [SerializeField]
        private Vector3 axis = new Vector3(0f, 1f, 0f);

        [Tooltip("Lookup curve to associate rotation and value. E.g. a \"time\" of 50 and value of 90 means that when this gauge reads 50, the needle will rotate 90 degrees.")]
        [SerializeField]
        private AnimationCurve valueToRotation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(100f, 360f));

        [Tooltip("If the value exceeds the maximum lookup value on the curve, should itloop back around or clamp at that max value?")]
        [SerializeField]
        private bool loopCurve = false;

        [Header("Springiness")]
        [SerializeField]
        private bool useSpring = true;

        [SerializeField]
        private bool isSpringClamped = false;

        [SerializeField]
        private float spring = 100f;
        [SerializeField]
        private float damper = 2.5f;

        [SerializeField]
        private float minSpringAngle = 0f;
        [SerializeField]
        private float maxSpringAngle = 90f;

        private Quaternion startRotation = Quaternion.identity;

        private AngleSpring springNeedle;

        /// <summary>
        /// The time of the curve's last key, which is the top of the value range used for looping.
        /// </summary>
        private float MaxValue => valueToRotation[valueToRotation.length - 1].time;

        private void Awake()
        {
            if (needle == null)
            {
                needle = cockpitRoot.Find(modelName);
            }

            startRotation = needle.localRotation;
            if (isSpringClamped)
            {
                springNeedle = new AngleSpring(spring, damper, minSpringAngle, maxSpringAngle);
            }
            else
            {
                springNeedle = new AngleSpring(spring, damper);
            }
        }

        private void Update()
        {
            if (GamePause.IsPaused)
            {
                return;
            }

            float dT = Time.deltaTime;
            if (dT < Mathf.Epsilon)
            {
                return;
            }

            // Spring and damper are pushed into the spring every frame, so inspector edits take
            // effect at once. The clamp angles are fixed in Awake.
            springNeedle.Spring = spring;
            springNeedle.Damper = damper;

            float value = Value;
            // With looping on, values above the last key wrap around: on the default 0 to 100
            // curve, 250 becomes 50 and reads 180 degrees. Values below zero are not wrapped.
            if (loopCurve)
            {
                while (value > MaxValue)
                {
                    value -= MaxValue;
                }
            }
            float rotation = valueToRotation.Evaluate(value);

            if (useSpring)
            {
                rotation = springNeedle.Update(rotation, Time.deltaTime);
            }

            Quaternion orientation = Quaternion.AngleAxis(rotation, axis);
            needle.localRotation = startRotation * orientation;
        }
    }
}
