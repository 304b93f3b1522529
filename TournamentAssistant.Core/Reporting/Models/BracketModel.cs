/*
 * Report row for one category bracket, with a nullable Order from IOrderable and display strings
 * for the category, bracket, extra info and letter.
 */
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class BracketModel : IOrderable
    {
        /// <summary>
        /// Nullable, so a row may carry no order at all.
        /// </summary>
        public int? Order { get; set; }        
        public string Category { get; set; }
        public int SportsmenCount { get; set; }
        public string CategoryBracket { get; set; }
        public string ExtraInfo { get; set; }
        public string Letter { get; set; } 

        public BracketModel()
        {

        }
    }
}
