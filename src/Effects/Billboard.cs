/*
 * Turns this object toward each camera just before that camera renders, through the render
 * pipeline's beginCameraRendering event, so every camera sees it facing itself. Awake caches the
 * transform, Start finds the child MeshRenderer, and the enable/disable pair adds and removes the
 * handler.
 */
using Falcon;
using UnityEngine;

namespace Falcon.Effects
{
    public class Billboard : MonoBehaviour
    {
        [SerializeField] private bool rotateAroundUp = true;
        [SerializeField] private bool alignToView;
        [SerializeField] private bool reverseAlign;

        private Transform transform;
        private MeshRenderer mesh;

        private void Awake()
        {
            transform= gameObject.transform;
        }

        void Start()
        {
            mesh = GetComponentInChildren<MeshRenderer>();
        }

        private void OnEnable()
        {
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering += BillboardToCamera;
        }

        private void OnDisable()
        {
            UnityEngine.Rendering.RenderPipelineManager.beginCameraRendering -= BillboardToCamera;
        }

        private void BillboardToCamera(UnityEngine.Rendering.ScriptableRenderContext context, Camera cam)
        {
            // Skips the turn while the renderer is not visible to any camera.
            if (!mesh.isVisible) return;

            if (alignToView)
            {
                Vector3 look = cam.transform.forward;
                if (reverseAlign) look *= -1f;
                // Flattening onto the horizontal plane limits the turn to yaw about world up.
                if (rotateAroundUp) look = Vector3.ProjectOnPlane(look, Vector3.up);
                transform.forward = -look;
            }
            else
            {
                Vector3 look = cam.transform.position - transform.position;
                if (rotateAroundUp) look = Vector3.ProjectOnPlane(look, Vector3.up);
                transform.forward = look;
            }
        }
    }
}
