// Stand-in for the Shapes library's immediate-mode drawing (Draw, DrawCommand, StyleStack, DashStack): the draw
// state (style and matrix, with its push/pop stack) is kept; the shapes are not drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Shapes
{
    public static class Draw
    {
        internal struct Style
        {
            public Color color;
            public float thickness;
            public ThicknessSpace thicknessSpace;
            public ShapesBlendMode blendMode;
            public LineGeometry lineGeometry;
            public LineEndCap lineEndCaps;
            public ScaleMode scaleMode;
            public CompareFunction zTest;
            public float zOffsetFactor;
            public bool useDashes;
            public DashStyle dashStyle;
        }

        static readonly Style s_Default = new Style
        {
            color = Color.white,
            thickness = 0.05f,
            thicknessSpace = ThicknessSpace.Meters,
            blendMode = ShapesBlendMode.Transparent,
            lineGeometry = LineGeometry.Flat2D,
            lineEndCaps = LineEndCap.Round,
            scaleMode = ScaleMode.Uniform,
            zTest = CompareFunction.LessEqual,
            dashStyle = new DashStyle()
        };

        internal static Style s_Style = s_Default;
        static readonly Stack<Matrix4x4> s_Matrices = new Stack<Matrix4x4>();

        static Draw()
        {
            Player.Resetting += () =>
            {
                ResetAllDrawStates();
                s_Matrices.Clear();
                DrawCommand.Current = null;
            };
        }

        public static Color Color { get => s_Style.color; set => s_Style.color = value; }
        public static float Thickness { get => s_Style.thickness; set => s_Style.thickness = value; }
        public static ThicknessSpace ThicknessSpace { get => s_Style.thicknessSpace; set => s_Style.thicknessSpace = value; }
        public static ShapesBlendMode BlendMode { get => s_Style.blendMode; set => s_Style.blendMode = value; }
        public static LineGeometry LineGeometry { get => s_Style.lineGeometry; set => s_Style.lineGeometry = value; }
        public static LineEndCap LineEndCaps { get => s_Style.lineEndCaps; set => s_Style.lineEndCaps = value; }
        public static ScaleMode ScaleMode { get => s_Style.scaleMode; set => s_Style.scaleMode = value; }
        public static CompareFunction ZTest { get => s_Style.zTest; set => s_Style.zTest = value; }
        public static float ZOffsetFactor { get => s_Style.zOffsetFactor; set => s_Style.zOffsetFactor = value; }
        public static bool UseDashes { get => s_Style.useDashes; set => s_Style.useDashes = value; }
        public static DashStyle DashStyle { get => s_Style.dashStyle; set => s_Style.dashStyle = value; }

        public static Matrix4x4 Matrix { get; set; } = Matrix4x4.identity;

        public static void ResetAllDrawStates()
        {
            s_Style = s_Default;
            s_Style.dashStyle = new DashStyle();
            Matrix = Matrix4x4.identity;
        }

        public static void ResetMatrix() => Matrix = Matrix4x4.identity;
        public static void ApplyMatrix(Matrix4x4 matrix) => Matrix *= matrix;
        public static void PushMatrix() => s_Matrices.Push(Matrix);

        public static void PopMatrix()
        {
            if (s_Matrices.Count == 0) throw new InvalidOperationException("Draw.PopMatrix: the matrix stack is empty (more pops than pushes).");
            Matrix = s_Matrices.Pop();
        }

        // The style is restored when the scope ends.
        public static StyleStack Scope => new StyleStack(s_Style);

        // Dashes on until the scope ends.
        public static DashStack DashedScope()
        {
            DashStack scope = new DashStack(s_Style.useDashes);
            s_Style.useDashes = true;
            return scope;
        }

        // Shapes drawn until the command is disposed go to this camera's frame.
        public static DrawCommand Command(Camera cam, RenderPassEvent cameraEvent = RenderPassEvent.BeforeRenderingPostProcessing)
        {
            if (cam == null) throw new ArgumentNullException(nameof(cam));
            return new DrawCommand(cam, cameraEvent);
        }

        // ---- Shapes: nothing is drawn ----

        public static void Line(Vector3 start, Vector3 end) { }
        public static void Line(Vector3 start, Vector3 end, float thickness) { }
        public static void Line(Vector3 start, Vector3 end, Color color) { }
        public static void Line(Vector3 start, Vector3 end, float thickness, Color color) { }
        public static void Disc(Vector3 pos, float radius, Color color) { }
        public static void Ring(Vector3 pos, float radius) { }
        public static void Ring(Vector3 pos, float radius, Color color) { }
        public static void Ring(Vector3 pos, float radius, float thickness) { }
        public static void Ring(Vector3 pos, float radius, float thickness, Color color) { }
        public static void Ring(Vector3 pos, Vector3 normal, float radius, float thickness, Color color) { }
        public static void Rectangle(Vector3 pos, Quaternion rot, float width, float height, Color color) { }
        public static void Sphere(Vector3 pos, float radius, Color color) { }
        public static void Torus(Vector3 pos, Vector3 normal, float radius, float thickness, Color color) { }

        /// <summary>
        /// This only checks that the path exists and is not disposed; the path is neither
        /// triangulated nor drawn, while in Shapes the polygon is triangulated as asked and
        /// rendered in the current color.
        /// </summary>
        public static void Polygon(PolygonPath path, PolygonTriangulation triangulation, Color color)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            path.ThrowIfDisposed();
        }
    }

    public sealed class DrawCommand : IDisposable
    {
        internal static DrawCommand Current;
        readonly DrawCommand m_Outer;
        bool m_Disposed;

        /// <summary>
        /// Each command remembers the command that was current when it was made and puts it back on
        /// Dispose, so commands can nest. Nothing drawn inside a command is collected or handed to
        /// the camera, whereas Shapes queues those shapes and renders them with this camera at
        /// cameraEvent.
        /// </summary>
        internal DrawCommand(Camera cam, RenderPassEvent cameraEvent)
        {
            camera = cam;
            this.cameraEvent = cameraEvent;
            m_Outer = Current;
            Current = this;
        }

        public Camera camera { get; }
        public RenderPassEvent cameraEvent { get; }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            Current = m_Outer;
        }
    }

    public struct StyleStack : IDisposable
    {
        readonly Draw.Style m_Saved;

        internal StyleStack(Draw.Style saved) { m_Saved = saved; }

        public void Dispose() => Draw.s_Style = m_Saved;
    }

    public struct DashStack : IDisposable
    {
        readonly bool m_Saved;

        internal DashStack(bool saved) { m_Saved = saved; }

        public void Dispose() => Draw.UseDashes = m_Saved;
    }
}
