/*
 * Holds the city and date strings for the main footer.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class MainFooterModel
    {
        public string City { get; set; }
        public string Date { get; set; }
    }
}
