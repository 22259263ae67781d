/*
 * Draws an integer as vector digits with Shapes immediate-mode calls after each camera render, in
 * this object's local space and also in edit mode. DrawText sets the draw style and matrix.
 * DrawNumber then splits the value into digits padded to LeadingZeroes, draws them left to right
 * and adds a minus stroke for negatives.
 */
using Shapes;
using UnityEngine;
using UnityEngine.Rendering;

namespace Falcon.ShapesUI
{
    [ExecuteAlways]
    public class ShapesUIVectorNumber : MonoBehaviour
    {
        [Header("Text")]
        public int Number = 123;
        public int LeadingZeroes = 1;

        /// <summary>
        /// Size is the digit height, and Width and Spacing are fractions of it, so the defaults
        /// give digits 0.5 wide and 1 tall with a 0.2 gap.
        /// </summary>
        public float Size = 1.0f;
        public float Width = 0.5f;
        public float Spacing = 0.2f;

        [Header("Display")]
        public Color TextColor = new Color(0f, 1f, 0.3960784f);
        public ShapesBlendMode BlendMode = ShapesBlendMode.TransparentPremultiply;



        public float LineLength = 1.0f;
        public float Thickness = 0.125f;
        public ThicknessSpace Space = ThicknessSpace.Noots;


        void OnEnable()
        {
            RenderPipelineManager.endCameraRendering += DrawText;
        }

        void OnDisable()
        {
            RenderPipelineManager.endCameraRendering -= DrawText;
        }
        /// <summary>
        /// A static scratch buffer shared by all instances and refilled on each DrawNumber call.
        /// </summary>
        static int[] DigitsToDraw = new int[32];


        /// <summary>
        /// Counts the base-10 digits of a positive number; zero or negative input returns 0.
        /// </summary>
        int GetDigitLength(int number)
        {
            int length = 0;
            while (number > 0)
            {
                number /= 10;
                length++;
            }
            return length;
        }

        void DrawNumber(int number, float x, float y, float digitWidth, float digitHeight, float spacing, int leadingZeroes)
        {
            bool isNegative = number < 0;
            number = Mathf.Abs(number);

            int length = GetDigitLength(number);

            // Leading zeroes goes here.
            if (length < leadingZeroes)
            {
                for (int i = leadingZeroes - length; i < length + leadingZeroes; i++)
                {
                    DigitsToDraw[i] = 0;
                }

                // For example, Number 7 with LeadingZeroes 3 has length 1 and is raised to length
                // 3, so the split below fills 0, 0, 7 and draws 007. Zero with LeadingZeroes 1
                // draws a single 0, and with LeadingZeroes 0 it draws nothing.
                length += leadingZeroes - length;
            }

            // Break the number into individual digits, stored in DigitsToDraw.
            for (int i = length - 1; i >= 0; i--)
            {
                int rightmostDigit = number % 10;
                DigitsToDraw[i] = rightmostDigit;


                number /= 10;
            }

            // Loop through the numbers in DRAW order.
            for (int i = 0; i < length; i++)
            {
                // Digit i starts at i times (digitWidth plus spacing), so with the defaults the
                // digits sit at x 0, 0.7 and 1.4.
                VectorDigits.DrawVectorDigit(DigitsToDraw[i], x + (i * digitWidth) + (i * spacing), y, digitWidth, digitHeight);
            }

            // Draw the negative sign one unit to the left of our first digit.
            if (isNegative)
            {
                Draw.Line(new Vector3(0 + x, 0 + y) * digitWidth + Vector3.left * (digitWidth + spacing), new Vector3(1 + x, 0 + y) * digitWidth + Vector3.left * (digitWidth + spacing));
            }
        }

        void DrawText(ScriptableRenderContext context, Camera camera)
        {
            // The Shapes Draw style is static, so it is reset before this component's style is
            // applied.
            Draw.ResetAllDrawStates();

            // Set style.
            Draw.Color = ConvertSpace(TextColor);
            Draw.ZTest = CompareFunction.Disabled;
            Draw.BlendMode = ShapesBlendMode.TransparentPremultiply;

            Draw.ScaleMode = Shapes.ScaleMode.Coordinate;
            Draw.BlendMode = ShapesBlendMode.TransparentPremultiply;
            Draw.LineGeometry = LineGeometry.Billboard;

            Draw.Thickness = Thickness;
            Draw.ThicknessSpace = Space;
            Draw.LineEndCaps = LineEndCap.Round;

            // Digit coordinates are local to this transform, so moving, rotating or scaling the
            // object moves the text.
            Draw.Matrix = transform.localToWorldMatrix;

            DrawNumber(Number, 0, 0, Size * Width, Size, Size * Spacing, LeadingZeroes);
        }

        // Copied from Shapes2D.
        static Color ConvertSpace(Color c)
        {
            // Converts RGB from gamma to linear space and leaves alpha unchanged.
            c.r = Mathf.GammaToLinearSpace(c.r);
            c.g = Mathf.GammaToLinearSpace(c.g);
            c.b = Mathf.GammaToLinearSpace(c.b);
            return c;
        }
    }
}
