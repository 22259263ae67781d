// Stand-in for the Shapes library's (Freya Holmér) style enums and DashStyle.
namespace Shapes
{
    public enum ThicknessSpace { Meters, Pixels, Noots }

    public enum ShapesBlendMode { Opaque, Transparent, TransparentPremultiply, Additive, Multiplicative, Screen }

    public enum LineGeometry { Flat2D, Billboard, Volumetric3D }

    public enum LineEndCap { None, Square, Round }

    public enum ScaleMode { Uniform, Coordinate }

    public enum PolygonTriangulation { FastConvexOnly, EarClipping }

    public enum DashType { Basic, Angled, Rounded }

    public enum DashSnapping { Off, Tiling, EndToEnd }

    public class DashStyle
    {
        public DashType type = DashType.Basic;
        public bool fixedCount;
        public DashSnapping snap = DashSnapping.Off;
        public float size = 4f;
        public float spacing = 4f;
        public float offset;
        public float shapeModifier = 1f;

        public static DashStyle defaultDashStyleRing => FixedDashCount(DashType.Basic, 16f);

        // A style of dashesPerTurn dashes along the whole shape, ratio of each period dashed.
        public static DashStyle FixedDashCount(DashType type, float dashesPerTurn, float ratio = 0.5f, DashSnapping snap = DashSnapping.Off, float offset = 0f, float shapeModifier = 1f) =>
            new DashStyle
            {
                type = type,
                fixedCount = true,
                snap = snap,
                size = dashesPerTurn,
                spacing = ratio,
                offset = offset,
                shapeModifier = shapeModifier
            };
    }
}
