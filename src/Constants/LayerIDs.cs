/*
 * Resolves Unity layer names once into both a layer index and a single-layer bit mask, and exposes
 * the game's layers as shared static values.
 */
using UnityEngine;

namespace Falcon.Constants
{
    public readonly struct UnityLayer
    {
        public readonly string Name;
        public readonly int Mask;
        public readonly int ID;

        /// <summary>
        /// NameToLayer returns -1 and GetMask returns 0 for a name not defined in the project, so a
        /// misspelt name silently matches nothing.
        /// </summary>
        public UnityLayer(string name)
        {
            Name = name;
            Mask = LayerMask.GetMask(name);
            ID = LayerMask.NameToLayer(name);
        }
    }

    // ID numbers of game layers
    public static class LayerIDs
    {
        // IDs below 32: 0 - 31
        public static readonly UnityLayer Default = new("Default");
        /// <summary>
        /// Masks are single bits and can be OR-ed to query several layers at once, as in
        /// Terrain.Mask | Water.Mask.
        /// </summary>
        public static readonly UnityLayer Terrain = new("Terrain");
        public static readonly UnityLayer Water = new("Water");
        public static readonly UnityLayer Hitbox = new("Hitbox");
        public static readonly UnityLayer EasyHitbox = new("EasyHitbox");
        public static readonly UnityLayer Physics = new("Physics");
        public static readonly UnityLayer Aircraft = new("Aircraft");
        public static readonly UnityLayer Debris = new("Debris");
        public static readonly UnityLayer Building = new("Building");
        public static readonly UnityLayer Weapon = new("Weapon");
        public static readonly UnityLayer Map = new("Map");
        public static readonly UnityLayer UI = new("UI");
        public static readonly UnityLayer Sensors = new("Sensors");
        public static readonly UnityLayer Countermeasure = new("Countermeasure");
    }
}
