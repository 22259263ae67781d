/*
 * Scatters a Density×Density jittered grid of objects over the terrain and keeps it wrapped inside
 * a square of side Size around the active camera, as prefab instances, as GPU-instanced mesh
 * draws, or both. InitializeScatters, run from Start, seeds Unity's global random generator,
 * places and sizes each cell, samples the terrain height, and fills _Scatters and/or the Scatter
 * and matrix arrays. Update then follows the camera, wraps every scatter that left the square,
 * resamples the ground height only for wrapped scatters, and redraws the instanced ones in
 * batches. Enabled areas sit in a static list so ClearAllScatters can reach them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Falcon.Game2;
using Falcon.Utilities;
using Falcon.Constants;
using Random = UnityEngine.Random;

namespace Falcon.Terrain
{
    public class ScatterArea : MonoBehaviour
    {
        [Header("Configuration")]
        public int Seed = 1234;
        /// <summary>
        /// Number of cells per side; 10 gives 100 scatters, each cell Size/Density = 100 units wide
        /// at the default Size.
        /// </summary>
        public int Density = 10;
        public float Size = 1000;
        /// <summary>
        /// Uniform scale is drawn from [1, 1 + SizeVariance], so 0.2 gives scales from 1.0 to 1.2.
        /// </summary>
        public float SizeVariance = 0.2f;
        /// <summary>
        /// Fraction of the cell spacing that a scatter may move each way on x and z; 0.5 with
        /// 100-unit cells gives ±50 units.
        /// </summary>
        public float Jitter = 0.5f;
        public bool AlignToTerrain;
        /// <summary>
        /// A prefab scatter is active only when the ground probe below it returns one of these
        /// physic materials, so an empty list leaves every prefab scatter inactive.
        /// </summary>
        public List<PhysicMaterial> AllowedMaterials = new List<PhysicMaterial>();

        [Header("GameObject Scatters")]
        [SerializeField] private GameObject ScatterPrefab;

        /// <summary>
        /// If this is not null, instanced meshes will be drawn for the scatters.
        /// This is more performant, but has limitations. Only one material can be
        /// drawn, and this cannot check against the ground material :(
        /// </summary>
        [Header("Instanced Scatters")]
        [Tooltip("If this is not null, instanced meshes will be drawn for the scatters. This is more performant, but has limitations. Only one material can be drawn, and this cannot check against the ground material :(")]
        public Mesh Mesh;
        /// <summary>
        /// Drawn on submesh 0 for every instanced scatter.
        /// </summary>
        public Material Material;
        /// <summary>
        /// When set, each scatter gets a random yaw of 0 to 360 degrees about the up axis;
        /// otherwise it gets the identity rotation.
        /// </summary>
        public bool UseRandomHeading;
        /// <summary>
        /// When set, scatters are turned toward the camera about the vertical axis every frame,
        /// which replaces any random heading.
        /// </summary>
        public bool IsBillboarding = true;
        /// <summary>
        /// Counts only prefab instances, not instanced scatters.
        /// </summary>
        public int ScatterCount => _Scatters.Count;

        // ----

        private Scatter[] ScatterObjects = new Scatter[0];

        /// <summary>
        /// ScatterMatrices[i] is the TRS matrix of ScatterObjects[i]; both hold Density² entries
        /// once a Mesh is set, and Update draws only while ScatterObjects is non-empty.
        /// </summary>
        private Matrix4x4[] ScatterMatrices = new Matrix4x4[0];

        /// <summary>
        /// Reused staging buffer; its length of 1023 also sets the batch size used by
        /// DrawScattersInstanced.
        /// </summary>
        private Matrix4x4[] InstanceBatch = new Matrix4x4[1023];

        /// <summary>
        /// Static, so it is shared by all areas and replaced whenever any area with a Mesh
        /// initializes.
        /// </summary>
        private static MaterialPropertyBlock PropertyBlock = null;

        private List<GameObject> _Scatters = new List<GameObject>();

        /// <summary>
        /// Update does nothing until InitializeScatters has finished at least once.
        /// </summary>
        private bool IsInitalized = false;

        private static List<ScatterArea> AllScatterAreas = new List<ScatterArea>();

        void Start()
        {
            InitializeScatters();
        }

        private void OnEnable()
        {
            // Registration follows the enabled state, so ClearAllScatters skips disabled areas.
            AllScatterAreas.Add(this);
        }

        private void OnDisable()
        {
            AllScatterAreas.Remove(this);
        }

        private void Update()
        {
            if (IsInitalized == false)
            {
                return;
            }

            // Without a FlightGame instance there is no active camera to follow.
            if (FlightGame.Instance == null)
            {
                return;
            }

            // Position ourselves at the player
            Vector3 cameraPosition = FlightGame.Instance.Cameras.ActiveCamera.transform.position;
            // Moving the area keeps its gizmo box on the camera; the scatters are wrapped against
            // cameraPosition directly.
            this.transform.position = cameraPosition;

            // Update GameObjects
            if (_Scatters.Count > 0)
            {
                UpdateScattersGameObject(cameraPosition);
            }

            // Draw Instanced!
            if (ScatterObjects.Length > 0)
            {
                UpdateScattersInstanced(cameraPosition);
                DrawScattersInstanced();
            }

        }

        /// <summary>
        /// Billboarded instanced scatters get a new rotation and matrix every frame, while the
        /// others are rebuilt only when they wrap.
        /// </summary>
        private void UpdateScattersInstanced(Vector3 cameraPosition)
        {
            // We are constantly trying to shift the points to always be within the constraints of the cameraPosition.
            // We only update the terrain position when the position changes, though

            float halfScatterSize = this.Size / 2;

            for (int i = 0; i < ScatterObjects.Length; i++)
            {
                Vector3 scatterPosition = ScatterObjects[i].position;

                // Shift all points while we need to near the player.
                bool checkTerrainHeight = false;
                // Each loop moves the scatter by whole multiples of Size until it lies within
                // ±Size/2 of the camera, so the pattern tiles. Example: with Size 1000 and the
                // camera at x 2600, the window is [2100, 3100], and a scatter at x 0 steps to
                // 1000, 2000, then 3000.
                while (scatterPosition.x < cameraPosition.x - halfScatterSize)
                {
                    scatterPosition.x += halfScatterSize * 2;
                    checkTerrainHeight = true;
                }
                while (scatterPosition.x > cameraPosition.x + halfScatterSize)
                {
                    scatterPosition.x -= halfScatterSize * 2;
                    checkTerrainHeight = true;
                }
                while (scatterPosition.z < cameraPosition.z - halfScatterSize)
                {
                    scatterPosition.z += halfScatterSize * 2;
                    checkTerrainHeight = true;
                }
                while (scatterPosition.z > cameraPosition.z + halfScatterSize)
                {
                    scatterPosition.z -= halfScatterSize * 2;
                    checkTerrainHeight = true;
                }

                if (IsBillboarding)
                {
                    // Update positon and matrix
                    if (checkTerrainHeight)
                    {
                        // The ground height is sampled only after a wrap, which keeps terrain
                        // queries to the scatters that moved.
                        scatterPosition.y = TerrainTools.GetTerrainHeightAtPosition(scatterPosition);
                    }
                    ScatterObjects[i].position = scatterPosition;

                    // Rotate to Face Camera
                    Vector3 lookDirection = cameraPosition - new Vector3(scatterPosition.x, scatterPosition.y, scatterPosition.z);
                    // Flattening onto the horizontal plane keeps billboards upright, so they turn
                    // only about the vertical axis.
                    lookDirection = Vector3.ProjectOnPlane(lookDirection, Vector3.up);

                    ScatterObjects[i].rotation = Quaternion.LookRotation(lookDirection, Vector3.up);
                    ScatterMatrices[i] = Matrix4x4.TRS(ScatterObjects[i].position, ScatterObjects[i].rotation, ScatterObjects[i].scale);
                }
                else if (checkTerrainHeight)
                {
                    // Update Terrain Height and matrix
                    scatterPosition.y = TerrainTools.GetTerrainHeightAtPosition(scatterPosition);
                    // Non-billboarded scatters keep their initial rotation, so only a wrap needs a
                    // new matrix.
                    ScatterObjects[i].position = scatterPosition;
                    ScatterMatrices[i] = Matrix4x4.TRS(ScatterObjects[i].position, ScatterObjects[i].rotation, ScatterObjects[i].scale);
                }
            }
        }

        /// <summary>
        /// Uses the same wrapping as the instanced path but moves transforms. After a wrap, one
        /// downward ground probe both sets the new height and decides, from the physic material it
        /// hits, whether the instance is shown.
        /// </summary>
        private void UpdateScattersGameObject(Vector3 cameraPosition)
        {
            // We are constantly trying to shift the points to always be within the constraints of the cameraPosition.
            // We only update the terrain position when the position changes, though
            var scatterSize = this.Size;

            float halfScatterSize = scatterSize / 2;
            for (int i = 0; i < _Scatters.Count; i++)
            {
                var scatter = _Scatters[i];
                var scatterPosition = scatter.transform.position;

                // Shift all points while we need to near the player.
                bool checkTerrainHeight = false;
                while (scatterPosition.x < cameraPosition.x - halfScatterSize)
                {
                    scatterPosition.x += halfScatterSize * 2;
                    checkTerrainHeight = true;
                }
                while (scatterPosition.x > cameraPosition.x + halfScatterSize)
                {
                    scatterPosition.x -= halfScatterSize * 2;
                    checkTerrainHeight = true;
                }
                while (scatterPosition.z < cameraPosition.z - halfScatterSize)
                {
                    scatterPosition.z += halfScatterSize * 2;
                    checkTerrainHeight = true;
                }
                while (scatterPosition.z > cameraPosition.z + halfScatterSize)
                {
                    scatterPosition.z -= halfScatterSize * 2;
                    checkTerrainHeight = true;
                }

                // Update terrain heights
                if (checkTerrainHeight)
                {
                    // The probe starts 50 units above the scatter's previous height, because y has
                    // not been updated yet at this point.
                    TerrainTools.GetTerrainIntersectionBelow(
                        scatterPosition + new Vector3(0, 50f, 0f),
                        true,
                        out Vector3 intersection,
                        out Vector3 normal,
                        out PhysicMaterial physicMaterial
                    );

                    scatter.gameObject.SetActive(AllowedMaterials.Contains(physicMaterial));

                    scatterPosition.y = intersection.y;
                    scatter.transform.position = scatterPosition;
                }

                // Rotate to Face Camera
                if (IsBillboarding)
                {
                    Vector3 lookDirection = cameraPosition - scatterPosition;

                    lookDirection = Vector3.ProjectOnPlane(lookDirection, Vector3.up);

                    // Setting forward turns the whole object toward the camera in the horizontal
                    // plane.
                    scatter.transform.forward = lookDirection;
                }
            }
        }

        /// <summary>
        /// Clears only the prefab instances of enabled areas; the instanced arrays are left as they
        /// are.
        /// </summary>
        public static void ClearAllScatters()
        {
            foreach (var scatterArea in AllScatterAreas)
            {
                scatterArea.ClearScatters();
            }
        }

        public void ClearScatters()
        {
            foreach (var scatter in _Scatters)
            {
                Destroy(scatter.gameObject);
            }
            // Destroy takes effect at the end of the frame, but the list is emptied at once so
            // Update stops touching these instances.
            _Scatters.Clear();
        }

        /// <summary>
        /// Reseeds before placing anything and destroys the old prefab instances, so running it
        /// again with the same settings rebuilds the same layout.
        /// </summary>
        public void InitializeScatters()
        {
            Random.InitState(Seed);
            ClearScatters();

            // Create Scatters
            _Scatters = new List<GameObject>();
            // Cell width, for example Size 1000 / Density 10 = 100. With a Density of 0 both loops
            // are empty and no scatters are made.
            float scatterSpacing = this.Size / this.Density;

            // Instanced Creation
            if (this.Mesh != null)
            {
                // The instanced arrays are reallocated only while a Mesh is set; otherwise they
                // keep their earlier contents.
                ScatterMatrices = new Matrix4x4[this.Density * this.Density];
                ScatterObjects = new Scatter[this.Density * this.Density];
                PropertyBlock = new MaterialPropertyBlock();
            }

            int scatterObjectIndex = 0;
            for (int x = 0; x < this.Density; x++)
            {
                for (int y = 0; y < this.Density; y++)
                {
                    // The grid runs from 0 to (Density-1)·spacing in world x and z, not around the
                    // area's position; Update later wraps it around the camera.
                    Vector3 position = new Vector3(
                        x * scatterSpacing,
                        0,
                        y * scatterSpacing
                    );
                    position.x += Random.Range(-scatterSpacing * this.Jitter, scatterSpacing * this.Jitter);
                    position.z += Random.Range(-scatterSpacing * this.Jitter, scatterSpacing * this.Jitter);

                    position.y = TerrainTools.GetTerrainHeightAtPosition(position);

                    // Randomize Rotation
                    Quaternion rotation = this.UseRandomHeading ? Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) : Quaternion.identity;

                    // Randomize scale
                    Vector3 scale = Vector3.one * Random.Range(1f, 1f + this.SizeVariance);

                    // Instantiate GameObjects
                    if (this.ScatterPrefab != null)
                    {
                        // The hit's physic material decides whether the new instance starts
                        // active.
                        TerrainTools.GetTerrainIntersectionBelow(
                            position + new Vector3(0, 50f, 0f),
                            true,
                            out Vector3 intersection,
                            out Vector3 normal,
                            out PhysicMaterial physicMaterial
                        );

                        var scatter = CreateScatter(this.ScatterPrefab, position, rotation, scale);
                        scatter.SetActive(AllowedMaterials.Contains(physicMaterial));
                        _Scatters.Add(scatter);
                    }

                    // Instantiate Instanced
                    if (this.Mesh != null)
                    {
                        // scatterObjectIndex runs from 0 to Density²-1 in x-major order, matching
                        // the array length.
                        this.ScatterObjects[scatterObjectIndex] = new Scatter(position, rotation, scale);
                        this.ScatterMatrices[scatterObjectIndex] = Matrix4x4.TRS(this.ScatterObjects[scatterObjectIndex].position, this.ScatterObjects[scatterObjectIndex].rotation, this.ScatterObjects[scatterObjectIndex].scale);
                        scatterObjectIndex++;
                    }

                }
            }

            IsInitalized = true;
        }

        private GameObject CreateScatter(GameObject scatterPrefab, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            // The instance has no parent, so position and rotation are in world space.
            var scatter = GameObject.Instantiate(scatterPrefab, position, rotation);
            scatter.transform.localScale = scale;
            return scatter;
        }

        private void DrawScattersInstanced()
        {
            // Draws the matrices in batches. Unity limits one DrawMeshInstanced call to 1023
            // instances.
            for (int start = 0; start < ScatterMatrices.Length; start += InstanceBatch.Length)
            {
                // Example: 2500 matrices are drawn in batches of 1023, 1023 and 454.
                int count = Mathf.Min(InstanceBatch.Length, ScatterMatrices.Length - start);
                Array.Copy(ScatterMatrices, start, InstanceBatch, 0, count);
                // The whole buffer is passed, but count limits how many entries are drawn; shadows
                // are neither cast nor received, and the draw goes to the Default layer.
                Graphics.DrawMeshInstanced(this.Mesh, 0, this.Material, InstanceBatch, count, ScatterArea.PropertyBlock, UnityEngine.Rendering.ShadowCastingMode.Off, false, LayerIDs.Default.ID);
            }
        }

        private void OnDrawGizmos()
        {
            // A cube of side Size centred on the area, which Update keeps at the camera; this is
            // the window the scatters are wrapped into.
            Gizmos.DrawWireCube(
                this.transform.position,
                Vector3.one * this.Size
            );
        }
    }
}
