/*
 * Report container for participant rows; GetReportRows returns an array copy of People taken at
 * the time of the call.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class TournamentProtocolModel: IReportRowsContainer
    {
        public List<TournamentPeopleModel> People { get; set; }

        public TournamentProtocolModel()
        {
            People = new List<TournamentPeopleModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return People.ToArray();
        }
    }
}
