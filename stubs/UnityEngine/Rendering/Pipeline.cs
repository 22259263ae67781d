// Stand-in for UnityEngine.Rendering's pipeline hooks (RenderPipelineManager, ScriptableRenderContext) and the
// Universal pipeline's RenderPassEvent: each frame every enabled camera "renders" in depth order, raising
// beginCameraRendering and endCameraRendering around a render that draws nothing.
using System;
using System.Linq;
using UnityEngine.Headless;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
    }

    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Player.Render += RenderFrame;
            Player.Resetting += () => { beginCameraRendering = null; endCameraRendering = null; };
        }

        // Cameras of lower depth render first; equal depths keep the order they became live.
        static void RenderFrame()
        {
            foreach (Camera cam in Camera.allCameras.OrderBy(c => c.depth).ToArray())
            {
                if (cam == null || !cam.isActiveAndEnabled) continue;
                Raise(beginCameraRendering, cam);
                Raise(endCameraRendering, cam);
            }
        }

        // Each handler on its own: one that throws is logged and the others still run, as in the player.
        static void Raise(Action<ScriptableRenderContext, Camera> handlers, Camera cam)
        {
            if (handlers == null) return;
            foreach (Action<ScriptableRenderContext, Camera> handler in handlers.GetInvocationList())
            {
                try { handler(default, cam); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent
    {
        BeforeRenderingPostProcessing = 550,
        AfterRendering = 1000
    }
}
