/*
 * Holds weapon fire flags and action callbacks; Reset clears only the three firing flags and
 * leaves every subscribed action in place.
 */
using System;

namespace Falcon.Controls
{
    public class WeaponInput
    {
        public bool IsFiring;
        public bool IsFlareFiring;
        public bool IsChaffFiring;
        public Action OnWeaponReleased;
        public Action OnSelectNextWeapon;
        public Action OnLockFront;
        public Action OnUnlock;

        public void Reset()
        {
            IsFiring = false;
            IsFlareFiring = false;
            IsChaffFiring = false;
        }
    }
}
