/*
 * Keeps one target's radar and HUD display state: its icon category, screen offset, heading and
 * flags. The constructor picks the category once from the target's type. After that, one of the
 * two positioning methods rewrites LocalScreenPosition and Heading on each update. The first gives
 * a top-down plan view; the B-scope version puts bearing across and range up.
 */
using System;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Game2.UI
{
    /// <summary>
    /// Отметка цели на радарном экране и HUD.
    /// </summary>
    [Serializable]
    public class GameRadarTrack
    {
        #region HUD and Radar Variables

        /// <summary>
        /// Тип цели для радара и HUD.
        /// </summary>
        public GameRadarTrackType TrackType { get; private set; } = GameRadarTrackType.Vehicle;

        /// <summary>
        /// Положение цели на экране.
        /// </summary>
        public Vector3 LocalScreenPosition = Vector3.zero;

        public Vector3 WorldPosition = Vector3.zero;

        #endregion

        public float Heading;

        public bool IsImportant;

        public bool IsFriendly;

        public bool IsEnemy => !IsFriendly;

        public bool IsTracking;
        
        public bool IsLocked;

        public GameRadarTrack(Target target)
        {
            // The air check runs first, so a type that passes both tests shows as Aircraft. Any
            // type that passes neither falls back to Vehicle.
            if (Target.IsAirTarget(target.TargetType))
            {
                TrackType = GameRadarTrackType.Aircraft;
            } else if (Target.IsAntiAir(target.TargetType))
            {
                TrackType = GameRadarTrackType.AntiAir;
            }
            else
            {
                TrackType = GameRadarTrackType.Vehicle;
            }
        }

        public void SetPositionRelativeToPlayer(Vector3 targetPosition, Vector3 playerPosition, Vector3 playerForward,
            float playerHeading, float targetHeading, float displayRangeMeters, float displayScreenSize)
        {
            targetPosition.y = 0;
            var transformMatrix = Matrix4x4.TRS(playerPosition, Quaternion.LookRotation(playerForward, Vector3.up), Vector3.one);
            // The inverse of the player's pose brings the target into the player's frame, with x
            // to the right and z straight ahead.
            var trackLocalPosition = transformMatrix.inverse.MultiplyPoint(targetPosition);
            // For example, with a 10000 m range and a 200 unit screen, a target 5000 m dead ahead
            // lands at (0, 100, 0).
            LocalScreenPosition = new Vector3(trackLocalPosition.x / displayRangeMeters * displayScreenSize, trackLocalPosition.z / displayRangeMeters * displayScreenSize,  0);
            Heading = playerHeading - targetHeading;
        }

        public void SetBScopePositionRelativeToPlayer(Vector3 targetPosition, Vector3 targetForward, Vector3 playerPosition, Vector3 playerForward,
            float displayRangeMeters, float displayScreenSize, float radarFieldOfView)
        {
            targetPosition.y = 0;
            var transformMatrix = Matrix4x4.TRS(playerPosition, Quaternion.LookRotation(playerForward, Vector3.up), Vector3.one);
            var trackLocalPosition = transformMatrix.inverse.MultiplyPoint(targetPosition);
            // The player's height is never flattened, so y is cleared here to keep the bearing and
            // distance horizontal.
            trackLocalPosition.y = 0;
            var angle = Vector3.SignedAngle(Vector3.forward, trackLocalPosition, Vector3.up);
            var dist = trackLocalPosition.magnitude / displayRangeMeters * displayScreenSize;
            // For example, with a 60° field of view, a target 15° to the right at 5000 m of a
            // 10000 m range gives (50, 100, 0).
            LocalScreenPosition = new Vector3(angle / radarFieldOfView * displayScreenSize, dist, 0);

            var playerToTargetDir = playerPosition - targetPosition;
            playerToTargetDir.y = 0;
            // This vector points from the target to the player. Adding 180 moves the -180..180
            // result into 0..360, so a target facing the player reads 180.
            var targetHeading = Vector3.SignedAngle(targetForward, playerToTargetDir, Vector3.up) + 180;
            Heading = targetHeading;
        }
    }
}
