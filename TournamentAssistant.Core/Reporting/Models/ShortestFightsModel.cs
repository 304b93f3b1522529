/*
 * Report container for shortest-fight rows; GetReportRows returns an array copy of Fights, so
 * later list changes do not affect rows already handed out.
 */
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class ShortestFightsModel: IReportRowsContainer
    {
        public List<ShortestFightModel> Fights { get; set; }

        public ShortestFightsModel()
        {
            Fights = new List<ShortestFightModel>();
        }

        public IEnumerable<object> GetReportRows()
        {
            return Fights.ToArray();
        }
    }
}
