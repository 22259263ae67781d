/*
 * Queue of launchers that share one weapon name; the name and guidance signature come from
 * whichever launcher was added last.
 */
using System.Collections.Generic;
using Falcon.Stores;
using Falcon.Weapons;

namespace Falcon.Vehicles
{
    public class WeaponGroup
    {
        public string Name { get; private set; } = "";
        public GuidanceType Signature { get; private set; }

        public Queue<Launcher> Launchers = new Queue<Launcher>();

        public void AddLauncher(Launcher launcher)
        {
            Name = launcher.LoadedWeaponName;
            Signature = launcher.PeekNextWeapon().SeekerSignature;
            Launchers.Enqueue(launcher);
        }
    }
}
