/*
 * Report container for bracket rows; GetReportRows returns an array copy of Brackets and throws if
 * the list was set to null.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class BracketsModel: IReportRowsContainer
    {
        public List<BracketModel> Brackets { get; set; }

        public BracketsModel()
        {
            Brackets = new List<BracketModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Brackets.ToArray();
        }
    }
}
