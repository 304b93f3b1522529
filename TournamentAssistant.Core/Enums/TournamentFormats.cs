/*
 * Competition formats numbered from 1; the later members take 2, 3 and 4 implicitly.
 */
namespace TournamentAssistant.Core.Enums
{
    public enum TournamentFormats : byte
    {
        Fights = 1,
        Patterns,
        PowerBreaking,
        SpecialTechnique
    }
}
