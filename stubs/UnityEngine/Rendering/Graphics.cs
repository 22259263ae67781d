// Stand-in for UnityEngine.Graphics, QualitySettings and Gizmos: draw calls that draw nothing, and the settings
// they would draw with.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count,
            MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera = null)
        {
            if (count > matrices.Length || count > 1023)
                throw new System.ArgumentOutOfRangeException(nameof(count), "Count must be in the range of 0 to 1023 and not exceed the matrices array.");
        }
    }

    public static class QualitySettings
    {
        static int s_Level = 3;

        public static int vSyncCount { get; set; } = 1;

        /// <summary>
        /// Only records the index; Unity also applies that level's settings, so vSyncCount would
        /// change with it.
        /// </summary>
        public static void SetQualityLevel(int index) => s_Level = index;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
