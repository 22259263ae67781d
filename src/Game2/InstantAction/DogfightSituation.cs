/*
 * Three dogfight situations: neutral, advantage, or disadvantage, Neutral being 0.
 */
namespace Falcon.Game2.InstantAction
{
    public enum DogfightSituation
    {
        Neutral,
        Advantage,
        Disadvantage
    }
}
