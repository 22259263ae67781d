/*
 * Exposes an object's faction name and coalition, and accepts a JFaction through SetFaction.
 */
namespace Falcon.Factions
{
    public interface IFriendOrFoe
    {
        string Faction { get; }
        Coalition Coalition { get; }

        void SetFaction(JFaction faction);
    }
}
