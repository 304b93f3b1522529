/*
 * Import file format versions, stored as a byte; Unknown is 100, apart from the numbered ones.
 */
namespace TournamentAssistant.Core.Enums
{
    public enum ImportFileVersion : byte
    {
        Version1 = 1,
        Version2 = 2,
        Version3 = 3,
        Unknown = 100
    }
}
