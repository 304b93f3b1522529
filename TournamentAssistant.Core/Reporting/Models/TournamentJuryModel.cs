/*
 * Report container listing jury members; each GetReportRows call copies the Jury list into a new
 * array.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class TournamentJuryModel: IReportRowsContainer
    {
        public List<JuryModel> Jury { get; set; }

        public TournamentJuryModel()
        {
            Jury = new List<JuryModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Jury.ToArray();
        }
    }
}
