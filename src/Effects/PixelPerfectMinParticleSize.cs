/*
 * Before each camera renders, sets the particle renderer's minimum particle size to
 * MinimumPixelSize divided by the screen width.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace Falcon.Effects
{
    public class PixelPerfectMinParticleSize : MonoBehaviour
    {
        public float MinimumPixelSize = 1.0f;

        [SerializeField] private ParticleSystemRenderer particleRenderer = null;

        private void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += ScaleWithScreenSize;
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= ScaleWithScreenSize;
        }

        private void ScaleWithScreenSize(ScriptableRenderContext context, Camera cam)
        {
            // minParticleSize is a fraction of the viewport, so 1 pixel on a 1920-wide screen
            // becomes about 0.00052.
            particleRenderer.minParticleSize = MinimumPixelSize / Screen.width;
        }
    }
}
