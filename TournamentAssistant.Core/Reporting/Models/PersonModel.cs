/*
 * Flat set of display strings for one person, used to fill the left and right sides of
 * ShortestFightModel.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class PersonModel
    {
        public string FullName { get; set; }
        public string Age { get; set; }
        public string Weight { get; set; }
        public string Team { get; set; }
        public string Coach { get; set; }
    }
}
