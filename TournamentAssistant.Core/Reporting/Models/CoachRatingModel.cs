namespace TournamentAssistant.Core.Reporting.Models
{
    /// <summary>
    /// One coach's row of the medal ranking.
    /// </summary>
    public class CoachRatingModel : TeamResultModel
    {
        public string Fio { get; set; }
    }
}
