/*
 * Keeps this shadow object under its ShadowSource each frame, snapped to the terrain below and
 * tilted to the terrain normal, and destroys the shadow once the source is gone.
 */
using UnityEngine;
using Falcon.Utilities;

namespace Falcon
{
    public class Shadow : MonoBehaviour
    {
        public Transform ShadowSource;

        private bool wasSourceDestroyed = false;

        private void Update()
        {
            if (ShadowSource == null)
            {
                // Destroy takes effect only at the end of the frame, so the flag below is what
                // stops this Update from reading the missing source.
                Destroy(gameObject);
                wasSourceDestroyed = true;
            }

            if (!wasSourceDestroyed)
            {
                UpdateShadowLocation();
            }
        }

        private void UpdateShadowLocation()
        {
            Vector3 position = ShadowSource.position;
            if (TerrainTools.GetTerrainIntersectionBelow(ShadowSource.position, true, out Vector3 intersectionPoint, out Vector3 intersectionNormal))
            {   // Project everything onto the terrain surface
                position.y   = intersectionPoint.y;
                transform.position = position;
                // Projecting the source's forward onto the terrain plane keeps the shadow flat on
                // slopes while it still faces the source's heading.
                Vector3 shadowForward = Vector3.ProjectOnPlane(ShadowSource.forward, intersectionNormal);
                transform.rotation    = Quaternion.LookRotation(shadowForward, intersectionNormal);
            }
            else
            {   // Cast straight down and don't account for terrain normal
                Vector3 shadowForward = Vector3.ProjectOnPlane(ShadowSource.forward, Vector3.up);
                transform.forward     = shadowForward;
                // Without a terrain hit, the shadow drops to world height 0.
                position.y            = 0f;
                transform.position    = position;
            }

        }
    }

    
}
