/*
 * Copies sport settings between the stored entity and the client model by matching property names
 * through ValueInjecter's InjectFrom.
 */
using Omu.ValueInjecter;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class SportSettingsConverter
    {
        public static SportSettings ToClient(SportSettingsEntity from)
        {
            SportSettings to = new SportSettings();
            // A null entity gives a default-constructed SportSettings, so ToClient never returns
            // null.
            if (from == null) return to;
            to.InjectFrom(from);
            return to;
        }

        public static SportSettingsEntity ToServer(SportSettings from)
        {
            SportSettingsEntity to = new SportSettingsEntity();

            to.InjectFrom(from);
            return to;
        }
    }
}
