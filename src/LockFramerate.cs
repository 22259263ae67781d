/*
 * Re-applies the locked frame-rate setting every frame; -1 restores Unity's platform default
 * target frame rate.
 */
using UnityEngine;

namespace Falcon
{
    public class LockFramerate : MonoBehaviour
    {
        public bool IsLocked => Falcon.Game2.GameSettings.System.UseLockedFPS;
        public int Framerate => Falcon.Game2.GameSettings.System.LockedFPS;

        private void Update()
        {
            // Set framerate
            Application.targetFrameRate = (IsLocked) ? Framerate : -1;
        }
    }
}
