using UnityEngine;

namespace Falcon.World
{
    /// <summary>
    /// The scene's weather and sky: wind, the clouds and the time of day, which turns the sun.
    /// Time of day runs in hours, 0 to 24, and advances with game time times Timescale.
    /// </summary>
    public class Environment : SingletonMonobehaviour<Environment>
    {
        [Tooltip("The directional light that is the sun; without one, the scene's first directional light. Its rotation follows the time of day.")]
        [SerializeField] private Light sun;
        [Tooltip("Compass heading in degrees that the sunlight shines toward at sunrise.")]
        [SerializeField] private float sunHeading = 270f;
        [SerializeField] private CloudMeshes clouds;
        [Tooltip("Wind in metres per second, in world axes.")]
        [SerializeField] private Vector3 windVelocityMS = Vector3.zero;
        [Tooltip("Hour of the day the scene starts at.")]
        [SerializeField, Range(0f, 24f)] private float timeOfDayHours = 12f;

        private const float kSunriseHours = 6f;
        private const float kSunsetHours = 18f;

        public Vector3 WindVelocityMS => windVelocityMS;

        public CloudMeshes Clouds => clouds;

        /// <summary>
        /// Hours of the day that pass per hour of game time. 0 holds the time of day, 1 runs it at
        /// game speed.
        /// </summary>
        public float Timescale { get; set; } = 1f;

        /// <summary>
        /// Runs once the whole scene is awake, so the scene's light and clouds can be found. The
        /// time of day set before then is kept.
        /// </summary>
        private void Start()
        {
            if (sun == null)
            {
                sun = FindSun();
            }
            if (clouds == null)
            {
                clouds = FindObjectOfType<CloudMeshes>();
            }

            SetTimeOfDayHours(timeOfDayHours);
        }

        private void Update()
        {
            if (Timescale > 0f)
            {
                SetTimeOfDayHours(timeOfDayHours + Time.deltaTime * Timescale / 3600f);
            }
        }

        public void SetTimeOfDayPreset(TimeOfDay preset)
        {
            SetTimeOfDayHours(GetPresetHours(preset));
        }

        /// <summary>
        /// Hours past 24 wrap into the next day. The sun climbs from the horizon at 6 to straight
        /// overhead at 12 and sets at 18; between sunset and sunrise it is below the horizon and
        /// its light is off.
        /// </summary>
        public void SetTimeOfDayHours(float hours)
        {
            timeOfDayHours = Mathf.Repeat(hours, 24f);

            if (sun == null)
            {
                return;
            }

            float elevation = (timeOfDayHours - kSunriseHours) / (kSunsetHours - kSunriseHours) * 180f;
            sun.transform.rotation = Quaternion.Euler(elevation, sunHeading, 0f);
            sun.enabled = timeOfDayHours >= kSunriseHours && timeOfDayHours <= kSunsetHours;
        }

        private static Light FindSun()
        {
            foreach (Light light in FindObjectsOfType<Light>())
            {
                if (light.type == LightType.Directional)
                {
                    return light;
                }
            }

            return null;
        }

        private static float GetPresetHours(TimeOfDay preset)
        {
            return preset switch
            {
                TimeOfDay.Dawn => kSunriseHours,
                TimeOfDay.Morning => 9f,
                TimeOfDay.Noon => 12f,
                TimeOfDay.Afternoon => 15f,
                TimeOfDay.Evening => kSunsetHours,
                _ => 12f,
            };
        }
    }
}
