/*
 * Maps pattern settings between the PatternSettingsEntity storage form and the PatternSettings
 * client model with ValueInjecter, which copies the properties whose names and types match.
 */
using Omu.ValueInjecter;
using System.Linq;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class PatternSettingsConverter
    {
        public static PatternSettings ToClient(PatternSettingsEntity from)
        {
            var toReturn = new PatternSettings();

            // A null entity yields a default PatternSettings, never null.
            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);
            return toReturn; 
        }

        public static PatternSettingsEntity ToServer(PatternSettings from)
        {
            var toReturn = new PatternSettingsEntity();
            toReturn.InjectFrom(from);
            return toReturn;
        }
    }
}
