/*
 * Lets XAML bind to every value of the enum set in EnumType as a List<object>, and supplies null
 * when EnumType is unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.Infrastracture.MarkupExtensions
{
    public class EnumCollectionExtension : MarkupExtension
    {
        public Type EnumType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (EnumType != null)
            {
                return CreateEnumValueList(EnumType);
            }
            return null;
        }

        private List<object> CreateEnumValueList(Type enumType)
        {
            // Each name is parsed back to its boxed value in Enum.GetNames order. Names sharing a
            // value produce repeated entries.
            return Enum.GetNames(enumType).Select(name => Enum.Parse(enumType, name)).ToList();
        }
    }
}
