/*
 * Plain data holder for the cover page text: organizer, logo, tournament title and a combined
 * city-and-date string.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class CoverPageModel
    {
        public string Organizer { get; set; }
        public string Logo { get; set; }
        public string TournamentTitle { get; set; }
        public string CityDate { get; set; }
    }
}
