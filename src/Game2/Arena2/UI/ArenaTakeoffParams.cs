/*
 * Holds a PlayerSpawnParams instance, created along with the object, for arena takeoff.
 */
using UnityEngine;

namespace Falcon.Game2.Arena2.UI
{
    public class ArenaTakeoffParams
    {
        public PlayerSpawnParams PlayerSpawn = new PlayerSpawnParams();
    }

}
