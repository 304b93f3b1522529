/*
 * Report model for one category round on an area, holding its pairs and exposing them as report
 * rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class CategoriesPairOrdersModel : IReportRowsContainer
    {
        public string CategoryName { get; set; }
        public string RoundName { get; set; }
        public List<PairModel> Pairs { get; set; }
        public int Round { get; set; }
        public bool IsRoundRobin { get; set; }
        public int Area { get; set; }
        /// <summary>
        /// Read-only alias of Area.
        /// </summary>
        public int AreaNumber { get { return Area; } }
        /// <summary>
        /// Uses character code 64 + Area, so area 1 gives "A" and area 2 gives "B"; area 0 gives
        /// "@", and ToUpper leaves A–Z unchanged.
        /// </summary>
        public string Letter { get { return (((char)(64 + this.Area)).ToString()).ToUpper(); } }

        public CategoriesPairOrdersModel()
        {
            Pairs = new List<PairModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Pairs.ToArray();
        }
    }
}
