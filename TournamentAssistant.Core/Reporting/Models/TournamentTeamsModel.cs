/*
 * Report container for team summary rows; each total is recomputed from Teams every time it is
 * read.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class TournamentTeamsModel : IReportRowsContainer
    {
        public List<TournamentTeamModel> Teams { get; set; }
        public int TotalSportsmen { get { return Teams.Sum(t => t.Sportsmen); } }
        public int TotalCoaches { get { return Teams.Sum(t => t.Coaches); } }
        public int TotalJury { get { return Teams.Sum(t => t.Jury); } }
        public int TotalAllowed { get { return Teams.Sum(t => t.Allowed); } }
        /// <summary>
        /// Unlike the per-team Total, this one includes jury but still leaves out Allowed: teams
        /// with (5, 2, 1) and (3, 1, 0) sportsmen, coaches and jury give 8 + 3 + 1 = 12.
        /// </summary>
        public int Total { get { return TotalSportsmen + TotalCoaches + TotalJury; } }

        public TournamentTeamsModel()
        {
            Teams = new List<TournamentTeamModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Teams.ToArray();
        }
    }
}
