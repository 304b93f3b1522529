namespace TournamentAssistant.Core.Models.Results
{
    /// <summary>
    /// A coach's medal counts, ranked as the teams are.
    /// </summary>
    public class TournamentCoactRating : TournamentTeamResult
    {
        public string Fio { get; set; }
    }
}
