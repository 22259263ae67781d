/*
 * Three strafing phases: Setup (0), Ingress (1), and Egress (2).
 */
namespace Falcon.UniversalAircraft
{
    public enum StrafeState
    {
        Setup,
        Ingress,
        Egress
    }
}
