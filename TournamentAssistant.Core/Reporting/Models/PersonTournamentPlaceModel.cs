/*
 * Report row for one person's tournament result; it carries a category name instead of a team,
 * keeps Place as text and has a separate integer Order.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class PersonTournamentPlaceModel
    {
        public string Place { get; set; }
        public string Fio { get; set; }
        public string Category { get; set; }
        public string Rang { get; set; }
        public string Region { get; set; }
        public string Coach { get; set; }
        public int Fights { get; set; }
        public int Wins { get; set; }
        public string DateOfBirth { get; set; }
        public string Weight { get; set; }
        public int Order { get; set; }
    }
}
