/*
 * Drives test guns from player input. Each frame it can copy the active camera's position and
 * rotation, then sets every gun's IsFiring from Left Control or Rewired player 0's button 58.
 */
using UnityEngine;
using Falcon.Game2;

using Rewired;

namespace Falcon.Weapons {
    public class GunTester : MonoBehaviour {
        /// <summary>
        /// All guns on the player
        /// </summary>
        public Gun[] Guns;

        /// <summary>
        /// Mirrors the player's camera
        /// </summary>
        public bool MirrorCamera = true;

        private void Update()
        {
            if (MirrorCamera)
            {
                transform.position = Game2.FlightGame.Instance.Cameras.ActiveCamera.transform.position;
                transform.rotation = Game2.FlightGame.Instance.Cameras.ActiveCamera.transform.rotation;
            }

            bool firing  = Input.GetKey(KeyCode.LeftControl);
            firing      |= ReInput.players.Players[0].GetButton(58);

            for (int i = 0; i < Guns.Length; i++)
            {
                var gun     = Guns[i];
                // This is written every frame, so releasing the input stops all guns on the next
                // Update.
                gun.IsFiring = firing;
            }
        }
    }
}
