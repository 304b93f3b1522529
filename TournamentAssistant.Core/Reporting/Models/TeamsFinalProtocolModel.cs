/*
 * Report section for one team's final results, with a nullable Order and the team's person result
 * rows, which GetReportRows returns as an array copy of People.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class TeamsFinalProtocolModel: IReportRowsContainer, IDetailedReportRowsContainer, IOrderable
    {
        public string Team { get; set; }
        public int? Order { get; set; }
        public List<PersonTournamentPlaceModel> People { get; set; }

        public TeamsFinalProtocolModel()
        {
            People = new List<PersonTournamentPlaceModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return People.ToArray();
        }
    }
}
