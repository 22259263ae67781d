/*
 * Before the main camera renders, scales VisualToScale up with distance from the camera so that
 * distant objects stay visible. Each time, it computes several candidate factors from the distance
 * in feet, the horizontal FOV and the screen width, exposes them as properties, and applies the
 * one picked by ActiveMethod. The result times ScalePower is never below 1. Pressing Comma toggles
 * the static EnableScaling for every instance; while it is off, the start scale is restored.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Falcon.Effects.Visibility
{
    public class SmartScaling : MonoBehaviour
    {
        private const float kMetersToFeet = 3.28084f;

        public enum Method
        {
            None,
            Serfoss,
            Chihirobelmo,
            Sanpats1,
            Sanpats1Clamped,
            Sanpats2,
            Melbevia
        }

        /// <summary>
        /// Static, so the toggle is shared by every instance.
        /// </summary>
        public static bool EnableScaling
        {
            get;
            set;
        } = true;

        public float SerfossFactor { get; private set; }
        public float ChihiroFactor { get; private set; }
        public float SanpatFactor1 { get; private set; }
        public float SanpatFactor1Clamped { get; private set; }
        public float SanpatFactor2 { get; private set; }

        [Tooltip("Multiplier applied to all scaling.")]
        [FormerlySerializedAs("scalePower")]
        [Range(0.0f, 10.0f)]
        public float ScalePower = 1.0f;
        /// <summary>
        /// The distance is reduced by this before any factor is computed, and clamped at zero.
        /// </summary>
        [Tooltip("Offset the distance by this much. Pushes off scaling.")]
        [FormerlySerializedAs("scaleOffset")]
        public float ScaleOffset = 0.0f;
        public Method ActiveMethod = Method.Serfoss;

        [SerializeField] [FormerlySerializedAs("visualToScale")] private Transform VisualToScale = null;

        /// <summary>
        /// Local scale captured in Awake or SetScalingTransform; every scale applied is a multiple
        /// of it.
        /// </summary>
        private Vector3 startScale = Vector3.one;

        void Awake()
        {
            if (VisualToScale != null)
            {
                startScale = VisualToScale.localScale;
            }
        }

        private void OnEnable()
        {
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering += OnCameraPreRender;
        }

        private void OnDisable()
        {
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering -= OnCameraPreRender;

            if (VisualToScale != null)
            {
                // Disabling leaves the visual at unit scale.
                VisualToScale.localScale = Vector3.one;
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Comma))
            {
                EnableScaling = !EnableScaling;
            }

            ActiveMethod = SelectMethod(ActiveMethod);
        }

        /// <summary>
        /// The previous target is reset to unit scale before the new target's current scale is
        /// recorded as its start scale.
        /// </summary>
        public void SetScalingTransform(Transform target)
        {
            if (VisualToScale != null)
            {
                VisualToScale.localScale = Vector3.one;
            }

            VisualToScale = target;
            startScale = VisualToScale.localScale;
        }

        private Method SelectMethod(Method activeMethod)
        {
            return activeMethod;
        }

        private void OnCameraPreRender(UnityEngine.Rendering.ScriptableRenderContext context, Camera cam)
        {
            if (VisualToScale == null) return; // We have nothing to update.
            // Other cameras are skipped, so the scale is set once per frame, for the main camera
            // only.
            if (cam != Camera.main) return; // We don't want to update our scale twice for each rendered frame.

            if (EnableScaling)
            {
                ScaleObject(cam);
            }
            else
            {
                VisualToScale.localScale = startScale;
            }
        }

        private void ScaleObject(Camera cam)
        {
            // Distance is measured from this component's transform, which may differ from
            // VisualToScale.
            float distanceMeters = Vector3.Distance(cam.transform.position, transform.position);

            distanceMeters -= ScaleOffset;
            if (distanceMeters <= 0.0f) distanceMeters = 0.0f;

            float distanceFeet = distanceMeters * kMetersToFeet;

            var horizontalFov = GetHorizontalFOV(cam);

            // Precalculate.
            SerfossFactor = CalculateSerfossFactor(distanceFeet);
            // All factors are computed every time, whichever method is active, so the properties
            // can be compared.
            SanpatFactor1 = CalculateSanpatsFactor1(SerfossFactor, horizontalFov, Screen.width);
            SanpatFactor1Clamped = Mathf.Min(SerfossFactor, SanpatFactor1);
            SanpatFactor2 = CalculateSanpatsFactor2(SerfossFactor, distanceFeet, horizontalFov, Screen.width);
            ChihiroFactor = CalculateChihirobelmoFactor(distanceFeet, horizontalFov, Screen.width);

            float finalScale = 1.0f;

            // A method with no case below, such as Melbevia, keeps finalScale at 1.
            switch (ActiveMethod)
            {
                case Method.None:
                    {
                        finalScale = 1.0f;
                        break;
                    }
                case Method.Serfoss:
                    {
                        finalScale = SerfossFactor;
                        break;
                    }
                case Method.Chihirobelmo:
                    {
                        finalScale = ChihiroFactor;
                        break;
                    }
                case Method.Sanpats1:
                    {
                        finalScale = SanpatFactor1;
                        break;
                    }
                case Method.Sanpats1Clamped:
                    {
                        finalScale = SanpatFactor1Clamped;
                        break;
                    }
                case Method.Sanpats2:
                    {
                        finalScale = SanpatFactor2;
                        break;
                    }
            }

            // The floor of 1 means scaling never shrinks the visual below its start scale.
            finalScale = Mathf.Max(finalScale * ScalePower, 1.0f);
            VisualToScale.localScale = startScale * finalScale;
        }

        /// <summary>
        /// Quadratic in distanceFeet/1000: 1000 m is 3280.84 ft, giving 3.28 and 1 + 0.3027 -
        /// 0.0159, about 1.287.
        /// </summary>
        private static float CalculateSerfossFactor(float distanceFeet)
        {
            const float kScale = 1000.0f;

            float distanceHundreds = distanceFeet / kScale;
            return Mathf.Max(1.0f + (0.09226f * distanceHundreds) - (0.00148f * (distanceHundreds * distanceHundreds)), 1.0f);
        }

        /// <summary>
        /// The Serfoss distance term is weighted by a quadratic in screen width and a linear term
        /// in horizontal FOV, then 1 is added; the result is floored at 1.
        /// </summary>
        private static float CalculateChihirobelmoFactor(float distanceFeet, float horizontalFov, float screenWidth)
        {
            const float kScale = 1000.0f;

            float distanceHundreds = distanceFeet / kScale;

            float x = screenWidth;
            float y = horizontalFov;

            return Mathf.Max((float)(
                                ((0.09226 * distanceHundreds) - (0.00148 * (distanceHundreds * distanceHundreds))) *
                                ((1.22E-07 * (x * x)) - (0.00117 * x) + 2.8)
                                 * ((0.02 * y) - 0.4) + 1), 1.0f);
        }

        /// <summary>
        /// horizontalFov*60/screenWidth is arcminutes per pixel: 90° on 1920 pixels gives 2.8125.
        /// With a Serfoss factor of 1.287 this gives 1 + 0.287 × 1.8125, about 1.52.
        /// </summary>
        private static float CalculateSanpatsFactor1(float serfossFactor, float horizontalFov, float screenWidth)
        {
            return Mathf.Max(1.0f + ((serfossFactor - 1.0f) * (((horizontalFov * 60.0f) / screenWidth) - 1.0f)), 1.0f);
        }

        /// <summary>
        /// distance is in feet here; below 6000 ft the factor is blended linearly toward 1,
        /// reaching 1 at zero distance.
        /// </summary>
        private static float CalculateSanpatsFactor2(float serfossFactor, float distance, float horizontalFov, float screenWidth)
        {
            float sf2 = serfossFactor * ((horizontalFov * 60.0f) / (2.0f * screenWidth));

            if (((horizontalFov * 60.0f) / 2.0f) > 2.0f && distance < 6000.0f)
            {
                float blendScale = distance / 6000.0f;

                sf2 = 1.0f + ((sf2 - 1.0f) * blendScale);
            }

            return Mathf.Max(sf2, 1.0f);
        }

        /// <summary>
        /// Turns Unity's vertical FOV into a horizontal one: 60° at a 16:9 aspect gives 2·atan(tan
        /// 30° × 1.778), about 91.5°.
        /// </summary>
        public static float GetHorizontalFOV(Camera cam)
        {
            float vFov = cam.fieldOfView;
            return Mathf.Atan(Mathf.Tan(vFov * Mathf.Deg2Rad * 0.5f) * cam.aspect) * 2f * Mathf.Rad2Deg;
        }
    }
}
