// Stand-in for the Shapes library's shape components and ImmediateModeShapeDrawer: components keep their
// properties; the drawer's DrawShapes(Camera) is called for each camera each frame while it is enabled.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Shapes
{
    public class ImmediateModeShapeDrawer : MonoBehaviour
    {
        public virtual void DrawShapes(Camera cam) { }

        public virtual void OnEnable() => RenderPipelineManager.beginCameraRendering += DrawShapesSRP;

        public virtual void OnDisable() => RenderPipelineManager.beginCameraRendering -= DrawShapesSRP;

        void DrawShapesSRP(ScriptableRenderContext context, Camera cam) => DrawShapes(cam);
    }

    public abstract class ShapeRenderer : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        /// <summary>
        /// Setting the color here only stores it; in Shapes the new color also reaches the shape as
        /// it is rendered.
        /// </summary>
        public virtual Color Color { get => m_Color; set => m_Color = value; }
    }

    public class Disc : ShapeRenderer
    {
        [SerializeField] float m_Radius = 1f;
        [SerializeField] float m_AngRadiansEnd = Mathf.PI * 1.5f;

        public float Radius { get => m_Radius; set => m_Radius = Mathf.Max(0f, value); }
        public float AngRadiansEnd { get => m_AngRadiansEnd; set => m_AngRadiansEnd = value; }
    }

    public class Line : ShapeRenderer
    {
    }

    public class Polyline : ShapeRenderer
    {
        [SerializeField] List<Vector3> m_Points = new List<Vector3>();
        [SerializeField] List<Color> m_Colors = new List<Color>();

        public int Count => m_Points.Count;
        public Vector3 this[int index] => m_Points[index];

        // Replaces the points (and their colors, white when none are given).
        public void SetPoints(IReadOnlyCollection<Vector3> points, IReadOnlyCollection<Color> colors = null)
        {
            if (colors != null && colors.Count != points.Count)
                throw new ArgumentException("Polyline.SetPoints: the colors must match the points one to one.");
            m_Points = new List<Vector3>(points);
            m_Colors = colors != null ? new List<Color>(colors) : new List<Color>(new Color[points.Count]);
            if (colors == null) for (int i = 0; i < m_Colors.Count; i++) m_Colors[i] = Color.white;
        }
    }

    public class Polygon : ShapeRenderer
    {
    }

    public class Quad : ShapeRenderer
    {
        [SerializeField] Vector3[] m_Vertices = { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };

        public void SetQuadVertex(int index, Vector3 value)
        {
            if (index < 0 || index > 3) throw new IndexOutOfRangeException("Quad vertex index must be 0 to 3.");
            m_Vertices[index] = value;
        }
    }
}
