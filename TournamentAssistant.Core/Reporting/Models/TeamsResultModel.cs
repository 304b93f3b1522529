/*
 * Report container for team result rows; the constructor starts Teams empty, and GetReportRows
 * returns an array copy of it.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class TeamsResultModel: IReportRowsContainer
    {
        public List<TeamResultModel> Teams { get; set; }

        public TeamsResultModel()
        {
            Teams = new List<TeamResultModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Teams.ToArray();
        }
    }
}
