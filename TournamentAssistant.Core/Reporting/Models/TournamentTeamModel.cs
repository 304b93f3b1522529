/*
 * Summary row for one team with integer counts of sportsmen, coaches, jury and allowed.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class TournamentTeamModel
    {
        public int Number { get; set; }
        public string Team { get; set; }
        public string Region { get; set; }
        public int Sportsmen { get; set; }
        public int Coaches { get; set; }
        public int Jury { get; set; }
        public int Allowed { get; set; }
        /// <summary>
        /// Adds only sportsmen and coaches, leaving out Jury and Allowed: 5 sportsmen, 2 coaches
        /// and 1 jury gives 7.
        /// </summary>
        public int Total { get { return Sportsmen + Coaches; } }

    }
}
