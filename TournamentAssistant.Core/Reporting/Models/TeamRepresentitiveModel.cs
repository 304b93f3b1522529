/*
 * Row for one team representative; the coach, judge, doctor and press columns are strings rather
 * than booleans, holding whatever text the report should print.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class TeamRepresentitiveModel
    {
        public int Number { get; set; }
        public string Fio { get; set; }
        public string City { get; set; }
        public string IsCoach { get; set; }
        public string IsJudge { get; set; }
        public string IsDoctor { get; set; }
        public string IsPress { get; set; }
    }
}
