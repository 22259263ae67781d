/*
 * Counts TimeToLive down each frame and then destroys the wreck. Before that it stops the child
 * particle systems and detaches them so they are not destroyed with it.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Falcon.Vehicles
{
    public class Wreck : MonoBehaviour
    {
        public float TimeToLive = 600f;
        private bool isDestroyed;

        private void OnEnable()
        {

        }

        private void OnDisable()
        {

        }

        private void Update()
        {
            if (isDestroyed)
            {
                return;
            }

            TimeToLive -= Time.deltaTime;

            if (TimeToLive <= 0)
            {
                foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
                {
                    p.Stop();
                    // Unparented systems keep existing, so particles already emitted can finish
                    // after the wreck is gone.
                    p.transform.SetParent(null);
                }

                Object.Destroy(gameObject);
                isDestroyed = true;
            }
        }

        private void CleanUp()
        {
            Object.Destroy(gameObject);
        }
    }
}
