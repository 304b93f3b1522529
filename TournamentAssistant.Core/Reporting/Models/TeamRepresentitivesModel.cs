/*
 * Report container for representative rows; it starts with an empty Representitives list, and
 * GetReportRows returns an array copy of it, throwing if the list was replaced with null.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class TeamRepresentitivesModel: IReportRowsContainer
    {
        public List<TeamRepresentitiveModel> Representitives { get; set; }

        public TeamRepresentitivesModel()
        {
            Representitives = new List<TeamRepresentitiveModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Representitives.ToArray();
        }
    }
}
