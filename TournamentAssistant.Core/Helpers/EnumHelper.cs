using System;
using System.ComponentModel;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers.Extensions;

namespace TournamentAssistant.Core.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// The member's Description, or "" when it has none (unlike EnumExtentions.Description,
        /// which falls back to the member name).
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            string description = value.Description();
            return description == value.ToString() ? string.Empty : description;
        }

        public static string GetBracketGenerationTypeDescription(BracketGenerationType type)
        {
            switch (type)
            {
                case BracketGenerationType.CloseSeeding:
                    return "Посев участников подряд";
                case BracketGenerationType.OddEvenSeeding:
                    return "Посев по чётным и нечётным местам";
                case BracketGenerationType.StandardSeeding:
                    return "Стандартный посев";
                case BracketGenerationType.SimplifiedSeeding:
                    return "Упрощённый посев";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The member of TEnum with the same number, e.g. a TournamentType as its ExecutionSchema.
        /// </summary>
        public static TEnum GetEnumValue<TEnum>(Enum value) where TEnum : struct
        {
            return (TEnum)Enum.ToObject(typeof(TEnum), Convert.ToInt64(value));
        }
    }
}
