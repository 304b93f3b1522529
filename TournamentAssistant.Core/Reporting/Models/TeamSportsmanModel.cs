/*
 * Row for one sportsman in a team list; every field except Number is text, including DateOfBirth,
 * Weight and Confirmed, so the values are formatted before the row is filled.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class TeamSportsmanModel
    {
        public int Number { get; set; }
        public string Fio { get; set; }
        public string Team { get; set; }
        public string Region { get; set; }
        public string City { get; set; }
        public string Rang { get; set; }
        public string DateOfBirth { get; set; }        
        public string Coach { get; set; }
        public string Weight { get; set; }
        public string Confirmed { get; set; }
    }
}
