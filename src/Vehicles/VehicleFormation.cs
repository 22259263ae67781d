/*
 * Runs the high-level AI for a formation of vehicle groups and keeps a static registry of all live
 * formations so they can find each other as enemies. Construction registers the formation and
 * starts a self-rescheduling tick every 5 to 10 seconds, which acts on the current Role: capturing
 * strategic targets, hunting the nearest enemy formation, or doing nothing. Groups join through
 * AddGroup, and RemoveGroup runs when a group reports destruction; removing the last group
 * unregisters the formation, raises OnFormationDestroyed, cancels the tick and destroys the status
 * icon. Position, Coalition and LeadVehicle all read the first group's leader, so they need at
 * least one group.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Falcon.Damage;
using Falcon.World;
using Falcon.Factions;
using Falcon.Utilities;
using Falcon.Game2.Arena2;

namespace Falcon.Vehicles
{
    /// <summary>
    /// Carries no data; it is raised once from RemoveGroup when the last group is removed.
    /// </summary>
    public class OnFormationDestroyedEvent
    {
    }

    /// <summary>
    /// List entries used by the VehicleFormation class to hold and handle
    /// the individual vehicle types and counts.
    /// </summary>
    [System.Serializable]
    [System.Diagnostics.DebuggerDisplay("{Unit} x{Count}")]
    public class FormationElement
    {
        /// <summary>
        /// Unit and Count are stored exactly as given, with no validation of the name or of a zero
        /// or negative count.
        /// </summary>
        public string Unit;
        public int Count;

        public FormationElement(string vehicleName, int count)
        {
            Unit = vehicleName;
            Count = count;
        }
    }

    /// <summary>
    /// A VehicleFormation is a collection of VehicleGroups that have the same overall goal.
    /// 
    /// E.g. A group of tanks, artillery, and transports that are all heading to the same destination.
    /// </summary>
    public class VehicleFormation
    {
        public string Name { get; private set; } = "Default Formation";

        public List<VehicleGroup> Groups { get; private set; } = new List<VehicleGroup>();

        public VehicleGroup LeadGroup { get; private set; }

        /// <summary>
        /// This is the overall role that the formation has.
        /// </summary>
        public FormationRole Role { get; private set; } = FormationRole.None;

        public FormationType Type { get; private set; } = FormationType.Mechanized;

        public StrategicTarget2 TargetStrategic { get; private set; }

        public VehicleFormation TargetFormation { get; private set; }

        /// <summary>
        /// Invoked from RemoveGroup once Groups becomes empty, after the formation has already left
        /// AllFormations.
        /// </summary>
        public System.Action<OnFormationDestroyedEvent> OnFormationDestroyed;
        
        /// <summary>
        /// Multiplier passed to MoveToStrategicTarget, so a capturing formation stops inside the
        /// zone.
        /// </summary>
        public const float CaptureRadius = 0.5f; // % of the capture zone's radius to get close to.
        /// <summary>
        /// Also used in MoveToPosition as the spacing factor between groups.
        /// </summary>
        public const float DefendRadius = 1.5f; // % of the capture zone's radius to stay away from.

        /// <summary>
        /// Cancelled from RemoveGroup when the last group goes, or by the finalizer, which ends the
        /// FormationTick loop.
        /// </summary>
        private CancellationTokenSource tickCancellationSource = new CancellationTokenSource();

        /// <summary>
        /// Created lazily by AddGroup from the first group's coalition and faction, so it is null
        /// until a group joins.
        /// </summary>
        private VehicleGroupVisual visual;

        /// <summary>
        /// Separates "never had groups" (keep waiting) from "lost all groups" (stop ticking) in
        /// FormationTick.
        /// </summary>
        private bool wasFirstGroupAdded = false;

        public VehicleFormation()
        {
            // Registers before the first tick so other formations can see this one, and the tick
            // is started here so every formation runs its AI.
            AllFormations.Add(this);

            var token = tickCancellationSource.Token;
            FormationTick(token).Forget();
        }

        ~VehicleFormation()
        {
            tickCancellationSource.Cancel();
        }

        /// <summary>
        /// Chains to the default constructor, so Name and Type are set after the tick starts; the
        /// tick's first delay of at least 5 seconds lets them settle first.
        /// </summary>
        public VehicleFormation(string name, FormationType type) : this()
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// This runs every few seconds to figure out what have the formation should be doing.
        /// </summary>
        private async UniTaskVoid FormationTick(CancellationToken cancellationToken)
        {
            // Cancelling the token during this random 5 to 10 second wait ends the loop; the
            // randomness spreads formations so they do not all tick together.
            await UniTask.Delay(System.TimeSpan.FromSeconds(UnityEngine.Random.Range(5f, 10f)), cancellationToken: cancellationToken);

            // A formation that had groups and lost them all stops rescheduling here.
            if (wasFirstGroupAdded && Groups.Count == 0)
                return;

            // Not populated yet, so poll again without running role logic that reads Groups[0].
            if (Groups.Count == 0)
            {
                FormationTick(cancellationToken).Forget();
                return;
            }

            // Keeps the status icon attached to the current lead vehicle, which changes when
            // groups are removed.
            if (LeadVehicle != null && visual != null)
            {
                visual.FollowTransform = LeadVehicle.transform;
            }

            switch (Role)
            {
                // The second check also runs right after a new pick; if the closest enemy target
                // is already ours, another search happens, so a finished capture moves on in the
                // same tick.
                case FormationRole.Capture: // Find a target to capture, or capture a new one if it already is coloured.
                    {
                        if (TargetStrategic == null)
                        {
                            // Searches for targets held by the enemy coalition;
                            // FindClosestStrategicTargetOfCoalition may return null, and
                            // CaptureTarget then only sets the role.
                            TargetStrategic = StrategicTarget2.FindClosestStrategicTargetOfCoalition(Position, GetEnemyCoalition(Coalition));
                            CaptureTarget(TargetStrategic);
                        }

                        if (TargetStrategic != null && TargetStrategic.Coalition == Coalition)
                        {
                            TargetStrategic = StrategicTarget2.FindClosestStrategicTargetOfCoalition(Position, GetEnemyCoalition(Coalition));
                            CaptureTarget(TargetStrategic);
                        }

                        break;
                    }

                case FormationRole.Hunt: // Search for enemies and destory them
                    {
                        if (TargetFormation == null)
                        {
                            if (LeadVehicle == null)
                            {
                                Debug.LogError("There's no lead vehicle for this formation!");
                            }

                            if (Groups.Count == 0)
                            {
                                Debug.LogError("There are no groups in this formation!");
                            }

                            // Only formations with groups and the enemy coalition are considered;
                            // null leaves the formation searching until a later tick.
                            TargetFormation = FindClosestFormationOfCoalition(Position, GetEnemyCoalition(Coalition));

                            if (TargetFormation != null)
                            {
                                // Clears the target when that formation dies, so the next tick
                                // searches again.
                                TargetFormation.OnFormationDestroyed += (OnFormationDestroyedEvent _) =>
                                {
                                    TargetFormation = null;
                                };

                                visual.SetStatus("Attacking", TargetFormation.Name);
                            }
                            else
                            {
                                visual.SetStatus("Searching", "No Target");
                            }
                        }

                        if (TargetFormation != null)
                        {
                            if (LeadVehicle == null)
                            {
                                Debug.LogError("There's no lead vehicle for this formation!");
                            }

                            if (Groups.Count == 0)
                            {
                                Debug.LogError("There are no groups in this formation!");
                            }

                            // Closes in until within half of the best land range, then parks. For
                            // example, a max land range of 800 moves the formation while the
                            // target is more than 400 away and stops it at 400 or closer.
                            var distance = Vector3.Distance(TargetFormation.Position, Position);

                            var range = GetMaxRangeAgainstLand();

                            if (distance > (range * 0.5f))
                            {
                                MoveToPosition(TargetFormation.Position);
                            }
                            else
                            {
                                Stop();
                            }
                        }

                        break;
                    }

                case FormationRole.Defend: // Move near and stay at a strategic target
                    {
                        break;
                    }

                case FormationRole.None: // We lost our job.
                    {
                        break;
                    }
            }

            // Reschedules itself for every role, including Defend and None, so the loop runs until
            // cancellation or loss of all groups.
            FormationTick(cancellationToken).Forget();
        }

        /// <summary>
        /// Moves along the line to the target and stops radius times multiplier short of its
        /// centre. With distance 100 and radius 20, CaptureRadius gives 100 - 10 = 90 units of
        /// travel, ending 10 from the centre. If already closer, the length goes negative and the
        /// move backs away: distance 10 with DefendRadius gives 10 - 30 = -20, ending 30 from the
        /// centre.
        /// </summary>
        private void MoveToStrategicTarget(StrategicTarget2 target, float radiusMultiplier)
        {
            var difference = target.transform.position - Position;
            var distance = difference.magnitude;
            var targetPosition = difference.normalized * (distance - (target.Radius * radiusMultiplier));

            MoveToPosition(Position + targetPosition);
        }

        /// <summary>
        /// Blue and Red map to each other; any other coalition is treated as hostile to Red and
        /// gets Red.
        /// </summary>
        private static Coalition GetEnemyCoalition(Coalition ownCoalition)
        {
            switch (ownCoalition)
            {
                case Coalition.Blue:
                    return Coalition.Red;
                case Coalition.Red:
                    return Coalition.Blue;
                default:
                    return Coalition.Red;
            }
        }

        /// <summary>
        /// Only sets the role; the next tick picks a target.
        /// </summary>
        public void HuntForEnemies()
        {
            Role = FormationRole.Hunt;
        }

        /// <summary>
        /// Skips empty formations because Position would index an empty Groups list. The first
        /// formation with a strictly smaller distance wins ties; returns null when none match. Can
        /// return the caller itself if its coalition matches.
        /// </summary>
        public static VehicleFormation FindClosestFormationOfCoalition(Vector3 fromPosition, Coalition coalition)
        {
            VehicleFormation closest = null;
            var closestDistance = float.MaxValue;

            foreach (var formation in AllFormations)
            {
                if (formation.Groups.Count == 0 || formation.Coalition != coalition)
                    continue;

                var distance = Vector3.Distance(fromPosition, formation.Position);

                if (distance < closestDistance)
                {
                    closest = formation;
                    closestDistance = distance;
                }
            }

            return closest;
        }

        /// <summary>
        /// A formation joins on construction and leaves only when its last group is removed.
        /// A registered formation may have no groups yet, so check Groups before reading its
        /// Position.
        /// </summary>
        public static List<VehicleFormation> AllFormations { get; private set; } = new List<VehicleFormation>();

        /// <summary>
        /// The handler checks the target is still this formation, so a destroyed earlier target
        /// does not clear a newer one picked later.
        /// </summary>
        public void AttackFormation(VehicleFormation formation)
        {
            TargetFormation = formation;
            Role = FormationRole.Hunt;

            if (TargetFormation != null)
            {
                TargetFormation.OnFormationDestroyed += (OnFormationDestroyedEvent _) =>
                {
                    if (TargetFormation == formation)
                        TargetFormation = null;
                };

                MoveToPosition(TargetFormation.Position);
            }
        }

        /// <summary>
        /// Sets the role and moves once; the tick's Defend branch issues no further orders.
        /// </summary>
        public void DefendTarget(StrategicTarget2 target)
        {
            TargetStrategic = target;
            Role = FormationRole.Defend;

            if (TargetStrategic != null)
            {
                MoveToStrategicTarget(TargetStrategic, DefendRadius);
            }
        }

        /// <summary>
        /// Also used by the tick's Capture branch to retarget after a capture.
        /// </summary>
        public void CaptureTarget(StrategicTarget2 target)
        {
            TargetStrategic = target;
            Role = FormationRole.Capture;

            if (TargetStrategic != null)
            {
                MoveToStrategicTarget(TargetStrategic, CaptureRadius);
                visual.SetStatus("Capturing", TargetStrategic.DisplayName);
            }
        }

        /// <summary>
        /// Only sets the role; the tick keeps any existing TargetStrategic or finds the closest
        /// enemy target when it is null.
        /// </summary>
        public void CaptureAnyTarget()
        {
            Role = FormationRole.Capture;
        }

        /// <summary>
        /// These three read Groups[0] rather than LeadGroup, and all need at least one group.
        /// </summary>
        public JVehicle LeadVehicle { get { return Groups[0].Leader; } }

        public Vector3 Position { get { return Groups[0].Leader.transform.position; } }

        public Coalition Coalition { get { return Groups[0].Leader.Target.Coalition; } }

        /// <summary>
        /// Returns the largest MaxRange among group leaders whose targeting is enabled and can hit
        /// vehicles or structures; only leaders are checked, and the result is 0 when none qualify
        /// or Groups is empty.
        /// </summary>
        public float GetMaxRangeAgainstLand()
        {
            var max = 0f;

            foreach (var group in Groups)
            {
                if (group.Leader == null)
                    Debug.LogError("Somehow this failed.");

                var data = group.Leader.Data;

                if (data.Targeting.Enabled)
                {
                    if (data.Targeting.CanTargetVehicles || data.Targeting.CanTargetStructures)
                    {
                        if (data.Targeting.MaxRange > max)
                        {
                            max = data.Targeting.MaxRange;
                        }
                    }
                }
            }

            return max;
        }

        /// <summary>
        /// Same leader-only search as GetMaxRangeAgainstLand, filtered on aircraft.
        /// </summary>
        public float GetMaxRangeAgainstAir()
        {
            var max = 0f;

            foreach (var group in Groups)
            {
                var data = group.Leader.Data;

                if (data.Targeting.Enabled)
                {
                    if (data.Targeting.CanTargetAircraft)
                    {
                        if (data.Targeting.MaxRange > max)
                        {
                            max = data.Targeting.MaxRange;
                        }
                    }
                }
            }

            return max;
        }

        /// <summary>
        /// Same leader-only search, filtered on ships.
        /// </summary>
        public float GetMaxRangeAgainstSea()
        {
            var max = 0f;

            foreach (var group in Groups)
            {
                var data = group.Leader.Data;

                if (data.Targeting.Enabled)
                {
                    if (data.Targeting.CanTargetShips)
                    {
                        if (data.Targeting.MaxRange > max)
                        {
                            max = data.Targeting.MaxRange;
                        }
                    }
                }
            }

            return max;
        }

        /// <summary>
        /// Set by Stop and cleared by MoveToPosition; RemoveGroup reads it to decide whether to
        /// re-issue the lead group's move.
        /// </summary>
        public bool IsStopped { get; private set; }

        /// <summary>
        /// The icon prefab is blue for a Blue leader and red for any other coalition, and follows
        /// the first group's leader until the tick retargets it.
        /// </summary>
        public void AddGroup(VehicleGroup group)
        {
            wasFirstGroupAdded = true;

            if (visual == null)
            {
                var visualGameObject = group.Leader.Target.Coalition == Coalition.Blue ? Resources.Load<VehicleGroupVisual>("GroupIcons/GroupIconBlue") : Resources.Load<VehicleGroupVisual>("GroupIcons/GroupIconRed");
                visual = GameObject.Instantiate(visualGameObject);
                visual.InitializeAll(Name, Type, FactionLoader.GetFactionColor(group.Leader.Target.Faction), group.Leader.transform);
            }

            Groups.Add(group);

            // Ties the group's destruction to this formation, so the last group's death tears the
            // formation down.
            group.OnGroupDestroyed += (_) => RemoveGroup(group);

            if (LeadGroup == null)
            {
                LeadGroup = group;
            }
        }

        public bool CanCapture { get { return Type == FormationType.Mechanized; } }

        /// <summary>
        /// Removing a group that is not in Groups still runs the count check below.
        /// </summary>
        public void RemoveGroup(VehicleGroup group)
        {
            Groups.Remove(group);

            if (Groups.Count == 0)
            {
                // This formation has no more groups, so it should destroy itself.

                AllFormations.Remove(this);

                OnFormationDestroyed?.Invoke(new OnFormationDestroyedEvent());

                tickCancellationSource.Cancel();

                if (visual != null)
                {
                    GameObject.Destroy(visual.gameObject);
                }
            }
            else
            {
                if (LeadGroup == group)
                {
                    // Uses the departing group's last destination so the formation keeps heading
                    // to it after re-forming under Groups[0].
                    var position = LeadGroup.LastMovePosition;
                    LeadGroup = Groups[0];

                    if (!IsStopped)
                    {
                        MoveToPosition(position);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the width of the formation without any offsets to give an idea of the spread.
        /// </summary>
        public float GetMaxFormationWidth()
        {
            // Vee width uses the same spacing of 75 as VehicleGroup.MoveToPosition.
            float max = 0;

            foreach (var group in Groups)
            {
                var width = FormationBuilder.GetVeeWidth(75, group.Vehicles.Count);

                if (width > max)
                {
                    max = width;
                }
            }

            return max;
        }

        /// <summary>
        /// Faces from the lead group's leader toward the destination and places groups in a
        /// three-wide box around it. With a widest group of 200, the box spacing is 1.5 × 200 =
        /// 300, then each local offset is turned into world space by the position and rotation
        /// matrix. Needs LeadGroup to be set.
        /// </summary>
        public void MoveToPosition(Vector3 position)
        {
            var rotation = Quaternion.LookRotation(position - LeadGroup.Leader.transform.position, Vector3.up);
            var matrix = Matrix4x4.TRS(position, rotation, Vector3.one);

            var maxWidth = GetMaxFormationWidth();

            const float spacing = DefendRadius;
            var fancyOffset = spacing * maxWidth;

            for (var i = 0; i < Groups.Count; i++)
            {
                var offset = FormationBuilder.GetOffset3WideBox(i, fancyOffset);
                offset = matrix.MultiplyPoint(offset);

                Groups[i].MoveToPosition(offset);
            }

            IsStopped = false;
        }

        /// <summary>
        /// Parks every vehicle but keeps their targets; the next MoveToPosition unparks them.
        /// </summary>
        public void Stop()
        {
            foreach (var group in Groups)
            {
                group.Stop();
            }

            IsStopped = true;
        }
    }
}
