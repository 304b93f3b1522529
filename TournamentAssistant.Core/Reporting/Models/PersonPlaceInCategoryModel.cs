/*
 * Report row for one person's place within a category, mixing display strings with fight and win
 * counts; Place is stored as text, and Order is a separate integer.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class PersonPlaceInCategoryModel
    {
        public string Place { get; set; }
        public string Fio { get; set; }
        public string Team { get; set; }
        public string Region { get; set; }
        public string Coach { get; set; }
        public string Rang { get; set; }
        public int Fights { get; set; }
        public int Wins { get; set; }
        public string DateOfBirth { get; set; }
        public string Weight { get; set; }
        public int Order { get; set; }
    }
}
