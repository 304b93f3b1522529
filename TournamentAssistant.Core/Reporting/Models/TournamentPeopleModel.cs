/*
 * Row for one tournament participant, with separate first, last and display names, team and region
 * text, a coach and extra coach, a category with its integer index, fight and win counts, and
 * place as text.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class TournamentPeopleModel
    {
        public int Number { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Team { get; set; }
        public string Region { get; set; }       
        public string DateOfBirth { get; set; }        
        public string Coach { get; set; }
        public string ExtraCoach { get; set; }
        public string Weight { get; set; }
        public string Category { get; set; }
        public string Rang { get; set; }
        public int CategoryIndex { get; set; }
        public int Fights { get; set; }
        public int Wins{ get; set; }
        public string Place { get; set; }
    }
}
