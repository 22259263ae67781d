/*
 * Holds the serialized settings for one station: the StationNumber loadouts refer to, the
 * transform its stores load onto, its firing order and whether its pylon is hidden when empty. It
 * contains no logic of its own.
 */
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// Defines a group of mount points that can be loaded
    /// </summary>
    [System.Serializable]
    public class Station
    {
        [Tooltip("When true, launchers are never used and stores mounted directly.")]
        public bool IsHardpoint;
        [Tooltip("When true, mount points are mirred left/right.")]
        public bool IsMirrored;
        [Tooltip("Optional pylon that this station is on. Used for hiding pylons when no store is present.")]
        public GameObject Pylon;
        [Tooltip("Object onto which stores are loaded onto.")]
        public Transform StationReference;

        /// <summary>
        /// Min(1) constrains only the value entered in the inspector, not values set from code.
        /// </summary>
        [Min(1), Tooltip("Loadouts reference this number for what station to load onto.")]
        public int StationNumber = 1;
        [Tooltip("Sequence in which the stations fire. Lower numbers go first.")]
        public int FireOrder = 1;

        [Tooltip("When true, the associated pylon is hidden if there are no stores.")]
        public bool HidePylonWhenUnloaded = true;
    }
}
