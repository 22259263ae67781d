/*
 * Applies a camouflage texture to every MeshRenderer under this object by writing three shader
 * properties on each renderer's material. Awake caches the renderers and property IDs, so
 * SetCamouflage and SetTilingAndOffset depend on it having run first. The current tiling, offset,
 * index and enabled state are kept in fields, which lets SetTilingAndOffset re-run SetCamouflage
 * with the stored choice.
 */
using System;
using UnityEngine;

namespace Falcon
{
    public class Camouflage : MonoBehaviour
    {
        [SerializeField]
        private Vector2 StartTiling = new Vector2(0.2f, 0.2f);

        [SerializeField]
        private Vector2 StartOffset = new Vector2(0f, 0f);

        [SerializeField]
        private Texture[] CamoTextures = Array.Empty<Texture>();

        [SerializeField]
        private bool StartsWithCamo;

        [SerializeField]
        private int StartCamoIndex;

        /// <summary>
        /// Filled once in Awake, so renderers added under this object later are not included.
        /// </summary>
        private MeshRenderer[] meshes;
        private Vector2 tiling = new Vector2(0.2f, 0.2f);
        private Vector2 offset = new Vector2(0f, 0f);
        private int camoIndex;
        private bool camoEnabled;

        private int camoTextureId = -1;
        private int camoFactorId = -1;
        private int camoTextureTilingOffsetId = -1;

        public int NumberOfCamos => CamoTextures.Length;
        public bool HasCamo => NumberOfCamos > 0;

        private void Awake()
        {
            meshes = GetComponentsInChildren<MeshRenderer>();
            camoTextureId = Shader.PropertyToID("_CamoTex");
            camoTextureTilingOffsetId = Shader.PropertyToID("_CamoTex_TO");
            camoFactorId = Shader.PropertyToID("_CamoFactor");
        }

        private void Start()
        {   // Set up renderers
            if (StartsWithCamo)
            {
                SetCamouflage(true, StartCamoIndex);
                SetTilingAndOffset(StartTiling, StartOffset);
            }
        }

        public void SetCamouflage(bool enabled, int index)
        {
            camoEnabled = enabled;
            if (enabled)
            {
                // Indexes past the end are clamped to the last texture, so with three textures an
                // index of 7 becomes 2.
                camoIndex = Mathf.Min(index, CamoTextures.Length - 1);

                foreach (var meshRenderer in meshes)
                {
                    // Reading .material gives each renderer its own material instance, so the
                    // change affects only this object.
                    meshRenderer.material.SetFloat(camoFactorId, 1f);
                    meshRenderer.material.SetTexture(camoTextureId, CamoTextures[camoIndex]);
                    meshRenderer.material.SetVector(camoTextureTilingOffsetId, new Vector4(tiling.x, tiling.y, offset.x, offset.y));
                }
            }
            else
            {   // Set a black camo just to reset tiling
                foreach (var meshRenderer in meshes)
                {
                    meshRenderer.material.SetFloat(camoFactorId, 0f);
                    meshRenderer.material.SetVector(camoTextureTilingOffsetId, new Vector4(1f, 1f, 0f, 0f));
                }
            }
            
        }

        public void SetTilingAndOffset(Vector2 tiling, Vector2 offset)
        {
            // These assignments must come before the call below, which reads the fields when it
            // rebuilds the tiling/offset vector.
            this.tiling = tiling;
            this.offset = offset;
            SetCamouflage(camoEnabled, camoIndex);
        }
    }
}
