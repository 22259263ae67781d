/*
 * Switches a chosen component, particle emission and/or GameObject on or off depending on how far
 * the main camera is from this object. Start applies the initial state unconditionally. After
 * that, Update only calls EnableTargets when the in-range result flips, so targets changed by
 * other code are not overwritten every frame.
 */
using UnityEngine;
using Falcon.Utilities;

namespace Falcon.Effects
{
    /// <summary>
    /// Disables components and game objects when they are further than a threshold distance from the main camera.
    /// </summary>
    public class CullWithDistance : MonoBehaviour
    {
        [Tooltip("Distance at which the below objects will be disabled.")]
        public float Threshold = 100f;
        [Tooltip("Set this to disable a component when it is further than the threshold distance.")]
        public MonoBehaviour TargetComponent;
        [Tooltip("Set this to disable a particle system when it is further than the threshold distance.")]
        public ParticleSystem TargetParticleSystem;
        [Tooltip("Set this to disable an entire GameObject when it is further than the threshold distance.")]
        public GameObject TargetGameObject;

        private bool hasComponent;
        private bool hasParticleSystem;
        private bool hasGameObject;
        private bool wasInRange;

        private void Awake()
        {
            // The null checks are cached once here, so targets assigned after Awake are ignored.
            hasComponent = TargetComponent != null;
            hasGameObject = TargetGameObject != null;
            hasParticleSystem = TargetParticleSystem != null;
        }

        private void Start()
        {
            wasInRange = GetIsInRange();
            EnableTargets(wasInRange);
        }

        private void Update()
        {
            bool isInRange = GetIsInRange();
            if(isInRange != wasInRange)
            {
                EnableTargets(isInRange);
            }

            wasInRange = isInRange;
        }

        private bool GetIsInRange()
        {
            bool isInRange = true;

            // Without a main camera the object counts as in range, so its targets stay enabled.
            if(Camera.main != null)
            {
                isInRange = Maths.IsDistanceCloserThan(Camera.main.transform.position, transform.position, Threshold);
            }

            return isInRange;
        }

        private void EnableTargets(bool enableTarget)
        {
            if (hasGameObject)
            {
                TargetGameObject.SetActive(enableTarget);
            }

            if (hasComponent)
            {
                TargetComponent.enabled = enableTarget;
            }

            if(hasParticleSystem)
            {
                // Only emission is switched, so particles already alive finish their lifetime
                // instead of vanishing.
                var emitter = TargetParticleSystem.emission;
                emitter.enabled = enableTarget;
            }
        }
    }
}
