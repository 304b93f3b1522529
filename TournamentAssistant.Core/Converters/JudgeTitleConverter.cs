/*
 * Copies judge-title data between the stored entity and the client model by matching property
 * names through ValueInjecter's InjectFrom.
 */
using Omu.ValueInjecter;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class JudgeTitleConverter
    {
        public static JudgeTitle ToClient(JudgeTitleEntity from)
        {
            var to = new JudgeTitle();
            // A null entity yields a blank JudgeTitle rather than null.
            if (from == null) return to;
            to.InjectFrom(from);
            return to;
        }

        public static JudgeTitleEntity ToServer(JudgeTitle from)
        {
            var to = new JudgeTitleEntity();
            to.InjectFrom(from);
            return to;
        }
    }
}
