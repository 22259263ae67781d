/*
 * Maps each SurfaceOffset to the float that terrain meshes write into their material's
 * _DepthOffset property. Base gets the largest value, 6, and the values fall through Shore, Ground
 * and the three Surface layers down to 1, with Shadow at -1 and any other value at 0.
 */
using UnityEngine;

namespace Falcon.Terrain
{
    public static class Offsets
    {
        public static string PropertyName
        {
            get
            {
                return "_DepthOffset";
            }
        }

        public static float GetOffset(SurfaceOffset surface)
        {
            switch (surface)
            {
                case SurfaceOffset.Base:
                    return 6;

                case SurfaceOffset.Shore:
                    return 5;

                case SurfaceOffset.Ground:
                    return 4;

                case SurfaceOffset.SurfaceBottom:
                    return 3;

                case SurfaceOffset.SurfaceMid:
                    return 2;

                case SurfaceOffset.SurfaceTop:
                    return 1;
                case SurfaceOffset.Shadow:
                    return -1;
            }

            return 0f;
        }
    }

}
