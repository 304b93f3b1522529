/*
 * Copies termination reasons between the stored entity and the client model by matching property
 * names through ValueInjecter's InjectFrom.
 */
using Omu.ValueInjecter;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TerminationReasonConverter
    {
        public static TerminationReason ToClient(TerminationReasonEntity from)
        {
            var to = new TerminationReason();
            // A null entity gives a default-constructed TerminationReason, so ToClient never
            // returns null.
            if (from == null) return to;
            to.InjectFrom(from);
            return to;
        }

        public static TerminationReasonEntity ToServer(TerminationReason from)
        {
            var to = new TerminationReasonEntity();
            to.InjectFrom(from);
            return to;
        }
    }
}
