/*
 * Assessment format of a category, stored as a byte with Description labels: combat, pattern
 * events by group size, special technique or power breaking. Value 4 is skipped, and None is 100,
 * apart from the rest.
 */
using System.ComponentModel;

namespace TournamentAssistant.Core.Enums
{
    public enum FormatAssessment : byte
    {
        [Description("Поединки")]
        Combat = 0,

        [Description("Формальные Комплексы (ФК)")]
        PatternIndividual = 1,

        [Description("ФК-Пары")]
        PatternPairs = 2,

        [Description("ФК-Тройки")]
        PatternTrio = 3,

        [Description("ФК-Пятерки")]
        PatternFive = 5,

        [Description("Спец. Техника")]
        SpTechnique = 6,

        [Description("Разбив предметов")]
        PowerBreaking = 7,

        None = 100
    }
}
