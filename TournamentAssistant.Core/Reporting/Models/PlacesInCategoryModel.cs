/*
 * Report section listing the places in one category; it implements IOrderable with a nullable
 * Order and returns People as an array of rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class PlacesInCategoryModel : IReportRowsContainer, IDetailedReportRowsContainer, IOrderable
    {
        public string CategoryName { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string PageTitle { get; set; } = string.Empty;
        public int? Order { get; set; }
        public List<PersonPlaceInCategoryModel> People { get; set; }

        public PlacesInCategoryModel()
        {
            People = new List<PersonPlaceInCategoryModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return People.ToArray();
        }
    }
}
