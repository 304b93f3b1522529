/*
 * Turns enum values into display text. Description reads a DescriptionAttribute from the value's
 * enum field through reflection and falls back to the value's name, and GetDescriptions pairs
 * every value of an enum type with that text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TournamentAssistant.Core.Helpers.Extensions
{
    public static class EnumExtentions
    {
        public static string Description(this Enum value)
        {
            var customAttribute = value.GetCustomAttribute<DescriptionAttribute>();
            if (customAttribute == null)
                return value.ToString();

            return customAttribute.Description;
        }

        public static IEnumerable<EnumValueDescription> GetDescriptions(this Type enumType)
        {
            // A non-enum type returns null, not an empty list.
            if (!enumType.IsEnum)
                return null;

            return Enum.GetValues(enumType)
                .Cast<Enum>()
                .Select(e => new EnumValueDescription(e, e.Description()))
                .ToList();
        }

        private static T GetCustomAttribute<T>(this Enum value)
           where T : Attribute
        {
            var type = value.GetType();
            // The field is looked up by the value's ToString name. An undefined number, or a
            // combined flags value such as "A, B", has no matching field, so Description falls
            // back to ToString.
            var fieldInfo = type.GetField(value.ToString());

            if (fieldInfo == null)
                return default(T);

            var attribs = fieldInfo.GetCustomAttributes(typeof(T), false);

            return attribs.FirstOrDefault() as T;
        }
    }

    public class EnumValueDescription
    {
        public Enum Value { get; }
        public string Description { get; }

        public EnumValueDescription(Enum value, string description)
        {
            Value = value;
            Description = description;
        }
    }
}
