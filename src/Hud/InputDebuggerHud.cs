/*
 * Draws a live overlay of the player's flight controls with the Shapes library. DrawDebugger is
 * hooked to the render pipeline's per-camera event while the component is enabled. It only draws
 * when that camera is DrawCamera, a player aircraft exists and PlayerInput is active. The overlay
 * shows a square stick box with a dashed crosshair and a ring at the roll and pitch position. It
 * also shows a rudder bar above the box and throttle and nozzle bars to its right. All positions
 * are in DrawTransform's local space and scale with Size.
 */
using Falcon.Game2;
using Shapes;
using UnityEngine;
using UnityEngine.Rendering;


namespace Falcon.Hud
{
    public class InputDebuggerHud : MonoBehaviour
    {
        public Color Color = Color.white;
        public float Size = 50;

        public Transform DrawTransform;
        public Camera DrawCamera;

        public PlayerInput PlayerInput => FlightGame.Instance.PlayerInput;
        /// <summary>
        /// This check must run before anything reads PlayerInput, because that property uses
        /// FlightGame.Instance without a null check.
        /// </summary>
        private bool IsPlayerValid => FlightGame.Instance != null && FlightGame.Instance.PlayerAircraft != null;

        private void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += DrawDebugger;
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= DrawDebugger;
        }

        private void DrawDebugger(ScriptableRenderContext ctx, Camera cam)
        {
            // Every camera in the frame raises this event, so the overlay is queued only for
            // DrawCamera.
            if (DrawCamera != cam)
            {
                return;
            }

            if (!IsPlayerValid)
            {
                return;
            }

            if (!PlayerInput.IsActive)
            {
                return;
            }

            // Draw.Command queues the shapes for this camera to render just before
            // post-processing.
            using (Draw.Command(cam, UnityEngine.Rendering.Universal.RenderPassEvent.BeforeRenderingPostProcessing))
            {
                // Resetting first keeps draw states left by other Shapes users from changing this
                // overlay.
                Draw.ResetAllDrawStates();
                // With depth testing off, scene geometry never hides the overlay.
                Draw.ZTest = UnityEngine.Rendering.CompareFunction.Disabled;
                Draw.BlendMode = ShapesBlendMode.Transparent;
                Draw.ScaleMode = Shapes.ScaleMode.Coordinate;
                Draw.Color = Color;
                Draw.Thickness = 1;
                // Widths are in screen pixels, so lines stay 1 px thick whatever the distance or
                // scale.
                Draw.ThicknessSpace = ThicknessSpace.Pixels;

                // From here on, every coordinate is local to DrawTransform.
                Draw.Matrix = DrawTransform.localToWorldMatrix;

                // Each axis is scaled by Size, so an input of 1 reaches the box edge. For example,
                // with Size 50 and roll 0.5 the ring sits at x = 25.
                float roll = PlayerInput.FlightInput.Roll * Size;
                float pitch = PlayerInput.FlightInput.Pitch * Size;
                float yaw = PlayerInput.FlightInput.Yaw * Size;

                // Player Input Position Vector
                Draw.Ring(new Vector3(roll, pitch, 0), Size / 5);

                // Rudder
                Draw.Line(new Vector3(-Size, Size + 20, 0), new Vector3(Size, Size + 20, 0));
                // The yaw tick is a 20-unit vertical mark centred on the rudder bar, which sits
                // Size + 20 above the origin.
                Draw.Line(new Vector3(yaw, Size + 20 + 10, 0), new Vector3(yaw, Size + 20 - 10, 0));


                DashStyle.FixedDashCount(DashType.Basic, 5, 0.5f, DashSnapping.Off, 0.25f, 1f);
                // Draw.Scope saves the draw state and restores it when the block ends.
                using (Draw.Scope)
                {
                    // Pitch Ladder
                    Draw.Line(Vector3.up * Size, Vector3.down * Size, 0.5f);
                    Draw.Line(Vector3.right * Size, Vector3.left * Size, 0.5f);
                }

                // These four lines outline the square from -Size to +Size on both axes, which is
                // the full stick travel.
                Draw.Line((Vector3.up + Vector3.left) * Size, (Vector3.up + Vector3.right) * Size);
                Draw.Line((Vector3.up + Vector3.right) * Size, (Vector3.down + Vector3.right) * Size);
                Draw.Line((Vector3.down + Vector3.right) * Size, (Vector3.down + Vector3.left) * Size);
                Draw.Line((Vector3.down + Vector3.left) * Size, (Vector3.up + Vector3.left) * Size);

                // Throttle
                Draw.Line(Vector3.up * Size + Vector3.right * (Size + 20), Vector3.down * Size + Vector3.right * (Size + 20));
                // The tick's y position is Throttle * 2 * Size - Size. Throttle 0 sits at the
                // bottom (-Size), 1 at the top and 0.5 at the centre. For example, with Size 50
                // and throttle 0.75, y = 25.
                Draw.Line(new Vector3(Size + 10, PlayerInput.FlightInput.Throttle * Size * 2 - Size, 0), new Vector3(Size + 30, PlayerInput.FlightInput.Throttle * Size * 2 - Size, 0));

                if (PlayerInput.FlightInput.Afterburner > 0)
                {
                    // When afterburner is above 0, a second tick is drawn 5 units under the
                    // throttle tick.
                    Draw.Line(new Vector3(Size + 10, PlayerInput.FlightInput.Throttle * Size * 2 - Size - 5, 0), new Vector3(Size + 30, PlayerInput.FlightInput.Throttle * Size * 2 - Size - 5, 0));
                }

                // Nozzle
                Draw.Line(Vector3.up * Size + Vector3.right * (Size + 50), Vector3.down * Size + Vector3.right * (Size + 50));
                // NozzleAnalog uses the same mapping as throttle, on a bar Size + 50 to the right
                // of the origin.
                Draw.Line(new Vector3(Size + 40, PlayerInput.FlightInput.NozzleAnalog * Size * 2 - Size, 0), new Vector3(Size + 60, PlayerInput.FlightInput.NozzleAnalog * Size * 2 - Size, 0));
            }
        }
    }
}
