/*
 * Gender stored as a byte with short labels; weight categories sort by it, so Female, Male, Mixed.
 */
using System.ComponentModel;

namespace TournamentAssistant.Core.Enums
{
    public enum Gender : byte
    {
        [Description("Жен.")]
        Female = 0,
        [Description("Муж.")]
        Male = 1,
        [Description("Смешанная")]
        Mixed = 2
    }
}
