/*
 * Qualification kind, sport or tech, stored as a byte with display labels.
 */
using System.ComponentModel;

namespace TournamentAssistant.Core.Enums
{
    public enum QualificationType : byte
    {
        [Description("Спортивная ")]
        Sport = 0,

        [Description("Ученическая")]
        Tech = 1
    }
}
