/*
 * Report model for one category's weighing protocol, with header strings for age, category, time
 * and three weighing jurors, a head count, and the people who become the report rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class CategoryWeightingProtocolModel : IReportRowsContainer
    {

        public string Age { get; set; }

        public string Category { get; set; }

        public string TimeOfWeighting { get; set; }

        /// <summary>
        /// Set on its own, separately from People, so nothing keeps it equal to People.Count.
        /// </summary>
        public int CountOfPeople { get; set; }
        public string JuryOneOnWeighing { get; set; }
        public string JuryTwoOnWeighing { get; set; }
        public string JuryThreeOnWeighing { get; set; }

        public List<PersonWeightingProtocolModel> People { get; set; }

        public CategoryWeightingProtocolModel()
        {
            People = new List<PersonWeightingProtocolModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            // Returns an array copy of People taken at the time of the call.
            return People.ToArray();
        }
    }
}
