/*
 * Kinds of bracket: main, losers, third-place and round-robin, numbered from zero.
 */
namespace TournamentAssistant.Core.Enums
{
    public enum BracketType
    {
        Main = 0,
        Loosers = 1,
        ThirdPlace = 2,
        RoundRobin = 3
    }
}
