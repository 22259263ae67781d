/*
 * Seven surface offset levels, declared from Base through Shadow, with values 0 to 6.
 */
namespace Falcon.Terrain
{
    public enum SurfaceOffset
    {
        Base,
        Shore,
        Ground,
        SurfaceBottom,
        SurfaceMid,
        SurfaceTop,
        Shadow
    }
}
