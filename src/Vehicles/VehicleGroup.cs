/*
 * Holds an ordered list of JVehicles led by the first one added, and keeps a static registry of
 * live groups. Each added vehicle is watched through its damage and game object destruction
 * events; removal either promotes a new leader and re-forms, or, for the last vehicle, unregisters
 * the group and raises OnGroupDestroyed, which VehicleFormation uses to drop it. MoveToPosition
 * lays the vehicles out in a vee around the destination and records it, converted to world space,
 * as the last move position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using Falcon.Damage;
using Falcon.Factions;
using Falcon.Utilities;
using Falcon.World;

namespace Falcon.Vehicles
{
    public class VehicleGroupDestroyedEvent
    {

    }

    /// <summary>
    /// A VehicleGroup is an official, correctly formatted group of vehicles that are all going to
    /// accomplish the same goal. They can be moved separately.
    /// </summary>
    public class VehicleGroup
    {
        /// <summary>
        /// Groups join on construction and leave only when their last vehicle is removed.
        /// </summary>
        public static List<VehicleGroup> AllVehicleGroups = new List<VehicleGroup>();
        public Action<VehicleGroupDestroyedEvent> OnGroupDestroyed;

        public string Name { get; private set; } = "Default Group";

        public List<JVehicle> Vehicles { get; private set; } = new List<JVehicle>();

        public JVehicle Leader { get; private set; }

        /// <summary>
        /// Stored through ToWorldSpace and read back with ToUnitySpace.
        /// </summary>
        public Vector3 LastMovePosition { get { return lastMovePositionGlobalSpace.ToUnitySpace(); } }

        private Vector3 lastMovePositionGlobalSpace = Vector3.zero; // In world space.

        private bool hasFirstVehicleBeenAdded = false; // We use this to delay some of the logic.

        public VehicleGroup()
        {
            AllVehicleGroups.Add(this);
        }

        public VehicleGroup(string name) : this()
        {
            Name = name;
        }

        /// <summary>
        /// RemoveVehicle suppresses finalization once the group empties, so this only fires for
        /// groups collected while still holding vehicles.
        /// </summary>
        ~VehicleGroup()
        {
            OnGroupDestroyed?.Invoke(new VehicleGroupDestroyedEvent());
        }

        public VehicleGroup(string name, IEnumerable<JVehicle> vehicles) : this(name)
        {
            foreach (var vehicle in vehicles)
            {
                AddVehicle(vehicle);
            }
        }

        /// <summary>
        /// The first vehicle added becomes Leader and also sets the initial last move position.
        /// Both destruction sources call RemoveVehicle; the damage handler looks the vehicle up
        /// from the destroyed object.
        /// </summary>
        public void AddVehicle(JVehicle vehicle)
        {
            if (Leader == null)
            {
                Leader = vehicle;
            }

            Vehicles.Add(vehicle);

            void destroyedAction(DestroyedEvent destroyedEvent)
            {
                var jet = destroyedEvent.Destroyed.GetComponent<JVehicle>();
                RemoveVehicle(jet);
            }

            void destroyedGameObject()
            {
                RemoveVehicle(vehicle);
            }

            vehicle.Damage.OnDestroyedAction += destroyedAction;
            vehicle.OnVehicleGameObjectDestroyed += destroyedGameObject;

            if (!hasFirstVehicleBeenAdded)
            {
                lastMovePositionGlobalSpace = Leader.transform.position.ToWorldSpace();
                hasFirstVehicleBeenAdded = true;
            }
        }

        public void RemoveVehicle(JVehicle vehicle)
        {
            Vehicles.Remove(vehicle);

            if (Vehicles.Count == 0)
            {
                AllVehicleGroups.Remove(this);
                GC.SuppressFinalize(this);

                Leader = null;

                OnGroupDestroyed?.Invoke(new VehicleGroupDestroyedEvent());
            }
            else
            {
                // Add a new leader and realign the group.

                if (Leader == vehicle)
                {
                    // Index 0 becomes leader with no formation lead, followers are renumbered from
                    // 1, and the group re-forms on the old leader's move target.
                    Leader = Vehicles[0];
                    Leader.FormationLead = null;
                    Leader.FormationPosition = 0;

                    for (var i = 1; i < Vehicles.Count; i++)
                    {
                        Vehicles[i].FormationLead = Leader;
                        Vehicles[i].FormationPosition = i;
                    }

                    // Re-align the vehicles correctly.
                    MoveToPosition(vehicle.MoveTarget);
                }
            }
        }

        public void MoveToPosition(Vector3 position)
        {
            if (Leader == null)
            {
                Debug.LogWarning("VehicleGroup: Cannot move group " + Name + " because it has no leader.");
                return;
            }

            // Heading is taken before the destination is snapped to terrain height, so it uses the
            // original y.
            var rotation = Quaternion.LookRotation(position - Leader.transform.position, Vector3.up);

            position.y = TerrainTools.GetTerrainHeightAtPosition(position);
            var matrix = Matrix4x4.TRS(position, rotation, Vector3.one);

            for (var i = 0; i < Vehicles.Count; i++)
            {
                // Index 0 is the leader's slot at the vee's tip; only followers get FormationLead
                // and FormationPosition here.
                var offset = FormationBuilder.GetOffsetVee(i, 75);
                offset = matrix.MultiplyPoint(offset);

                Vehicles[i].MoveTarget = offset;
                Vehicles[i].IsParked = false;
                Vehicles[i].ShouldFaceDirectionWhenStopped = true;
                Vehicles[i].FaceDirection = rotation;

                if (i > 0)
                {
                    Vehicles[i].FormationPosition = i;
                    Vehicles[i].FormationLead = Leader;
                }
            }

            lastMovePositionGlobalSpace = position.ToWorldSpace();
        }

        public void Stop()
        {
            foreach (var vehicle in Vehicles)
            {
                vehicle.IsParked = true;
            }
        }

        /// <summary>
        /// Draws a 50-unit vertical line in the leader's local space, in faction colour, with depth
        /// testing off so it shows through terrain.
        /// </summary>
        public void DrawShapes(Camera camera)
        {
            if (Leader == null)
                return;

            using (Draw.Command(camera))
            {
                Draw.ResetAllDrawStates();

                Draw.Matrix = Leader.transform.localToWorldMatrix;
                Draw.Thickness = 2f;
                Draw.ThicknessSpace = Shapes.ThicknessSpace.Pixels;
                Draw.LineGeometry = Shapes.LineGeometry.Billboard;

                Draw.ZTest = UnityEngine.Rendering.CompareFunction.Disabled; // Show on top of other geometry.
                Draw.Line(Vector3.zero, Vector3.up * 50, FactionLoader.GetFactionColor(Leader.Target.Faction));
            }
        }
    }
}
