/*
 * Maps a tournament structure between its stored entity and the client model using ValueInjecter's
 * copy of same-named, same-typed properties, with no nested lists.
 */
using Omu.ValueInjecter;
using System.Linq;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TournamentStructureConverter
    {
        public static TournamentStructure ToClient(TournamentStructureEntity from)
        {
            var toReturn = new TournamentStructure();

            // A null entity gives a new default TournamentStructure instead of null.
            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);
            return toReturn;
        }

        public static TournamentStructureEntity ToServer(TournamentStructure from)
        {
            var toReturn = new TournamentStructureEntity();
            toReturn.InjectFrom(from);
            return toReturn;
        }
    }
}
