/*
 * Runway marking symbols: Zero through Nine have integer values 0 to 9, followed by Left, Center,
 * Right and Blank.
 */
namespace Falcon.Game2.Airfields
{
    public enum RunwayDigit
    {
        Zero,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Left,
        Center,
        Right,
        Blank
    }
}
