/*
 * Roles a registered member can have, such as sportsman, coach or judge, with Description labels;
 * stored as a byte starting at 1, so zero matches no member.
 */
using System.ComponentModel;

namespace TournamentAssistant.Core.Enums
{
    public enum MemberStatus : byte
    {
        [Description("Спортсмен")]
        Sportsman = 1,

        [Description("Тренер")]
        Coach = 2,

        [Description("Представитель команды")]
        Representitive = 3,

        [Description("Доктор")]
        Doctor = 4,

        [Description("Судья")]
        Judge = 5,

        [Description("Представитель СМИ")]
        Reporter = 6
    }
}
