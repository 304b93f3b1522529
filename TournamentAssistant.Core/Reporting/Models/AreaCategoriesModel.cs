/*
 * Report model that groups the per-category pair lists for one area and hands them to the report
 * as rows through GetReportRows.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class AreaCategoriesModel : IReportRowsContainer
    {
        public List<CategoriesPairOrdersModel> Pairs { get; set; }
        public int Area { get; set; }
        public string Letter { get; set; }
        public bool UseLetterInPairsOrder { get; set; }

        public AreaCategoriesModel()
        {
            Pairs = new List<CategoriesPairOrdersModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            // ToArray makes a copy, so pairs added to the list later do not show up in rows that
            // were already returned.
            return Pairs.ToArray();
        }
    }
}
