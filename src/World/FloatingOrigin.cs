using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Falcon.World
{
    /// <summary>
    /// Keeps the reference object near the Unity origin, where floats are precise. Once it strays
    /// past the threshold, every root object of the loaded scenes is moved back by its position.
    /// World space equals Unity space plus TotalOffset, so world positions do not change.
    /// </summary>
    public class FloatingOrigin : SingletonMonobehaviour<FloatingOrigin>
    {
        [Tooltip("Distance in metres from the Unity origin at which the world is moved back under the reference object.")]
        [SerializeField] private float threshold = 5000f;

        /// <summary>
        /// The sum of every shift so far, negated: a point's world position is its Unity position
        /// plus this.
        /// </summary>
        public static Vector3 TotalOffset { get; private set; } = Vector3.zero;

        /// <summary>
        /// Raised after each shift with the offset every object was moved by. Handlers add it to
        /// the Unity-space positions they keep, e.g. the last position a velocity is measured from.
        /// </summary>
        public static event Action<Vector3> OnOriginShiftFinished;

        /// <summary>
        /// The object the origin follows; null stops the shifting and leaves the world where it is.
        /// </summary>
        public Transform ReferenceObject { get; set; }

        /// <summary>
        /// Runs after the frame's movement, so the reference is measured where it ended up.
        /// </summary>
        private void LateUpdate()
        {
            if (ReferenceObject == null)
            {
                return;
            }

            Vector3 referencePosition = ReferenceObject.position;
            if (referencePosition.sqrMagnitude > threshold * threshold)
            {
                ShiftOrigin(-referencePosition);
            }
        }

        /// <summary>
        /// Moves everything back by TotalOffset, so that Unity space and world space are the same
        /// again.
        /// </summary>
        public void ResetOrigin()
        {
            if (TotalOffset != Vector3.zero)
            {
                ShiftOrigin(TotalOffset);
            }
        }

        private void ShiftOrigin(Vector3 offset)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (!scene.isLoaded)
                {
                    continue;
                }

                // Children move with their roots, so only the roots are moved.
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    root.transform.position += offset;
                }
            }

            TotalOffset -= offset;
            OnOriginShiftFinished?.Invoke(offset);
        }
    }
}
