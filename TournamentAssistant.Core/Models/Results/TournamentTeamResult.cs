namespace TournamentAssistant.Core.Models.Results
{
    /// <summary>
    /// A team's medal counts, weighted Rank and Place, as ReportService ranks them.
    /// </summary>
    public class TournamentTeamResult
    {
        public string TeamName { get; set; }
        public int FirstPlaces { get; set; }
        public int SecondPlaces { get; set; }
        public int ThirdPlaces { get; set; }
        public int Total { get; set; }
        public int Rank { get; set; }
        public int Place { get; set; }
    }
}
