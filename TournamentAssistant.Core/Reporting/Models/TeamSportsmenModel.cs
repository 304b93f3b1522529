/*
 * Report container for team member rows; GetReportRows copies TeamMembers into an array on each
 * call, so the result is a snapshot.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class TeamSportsmenModel: IReportRowsContainer
    {
        public List<TeamSportsmanModel> TeamMembers { get; set; }

        public TeamSportsmenModel()
        {
            TeamMembers = new List<TeamSportsmanModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return TeamMembers.ToArray();
        }
    }
}
