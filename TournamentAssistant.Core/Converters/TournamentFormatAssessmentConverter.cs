/*
 * Maps a single tournament format assessment between the entity and the client model by
 * ValueInjecter property copy, with no child lists and no Id handling.
 */
using Omu.ValueInjecter;
using System.Linq;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TournamentFormatAssessmentConverter
    {
        public static TournamentFormatAssessmentEntity ToServer(TournamentFormatAssessment from)
        {
            var toReturn = new TournamentFormatAssessmentEntity();
            toReturn.InjectFrom(from);
            return toReturn;
        }

        public static TournamentFormatAssessment ToClient(TournamentFormatAssessmentEntity from)
        {
            var toReturn = new TournamentFormatAssessment();

            // A null entity gives an empty model rather than null.
            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);
            return toReturn;
        }
    }
}
