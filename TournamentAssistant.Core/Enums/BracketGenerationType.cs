/*
 * Seeding styles for bracket generation, stored as a byte; values start at 1, so zero matches no
 * member.
 */
namespace TournamentAssistant.Core.Enums
{
    public enum BracketGenerationType : byte
    {
        CloseSeeding = 1,
        OddEvenSeeding = 2,
        StandardSeeding = 3,
        SimplifiedSeeding = 4,
        SecondCategoryWinnersBracket = 5,
        SecondCategoryLosersBracket = 6,
        PlayOffWinnersBracket = 7
    }
}
