namespace TournamentAssistant.Core.Reporting.Models
{
    /// <summary>
    /// One team's row of the medal ranking.
    /// </summary>
    public class TeamResultModel
    {
        public int Place { get; set; }
        public string Team { get; set; }
        public int Gold { get; set; }
        public int Silver { get; set; }
        public int Bronze { get; set; }
        public int Total { get; set; }
        public int Rank { get; set; }
    }
}
