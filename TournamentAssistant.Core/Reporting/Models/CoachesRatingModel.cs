/*
 * Report container whose rows are coach rating entries; each GetReportRows call copies the Coaches
 * list into a new array.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class CoachesRatingModel: IReportRowsContainer
    {
        public List<CoachRatingModel> Coaches { get; set; }

        public CoachesRatingModel()
        {
            Coaches = new List<CoachRatingModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Coaches.ToArray();
        }
    }
}
