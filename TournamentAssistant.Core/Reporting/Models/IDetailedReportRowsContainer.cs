namespace TournamentAssistant.Core.Reporting.Models
{
    /// <summary>
    /// Marks the row containers that list people one by one (places in categories, the teams'
    /// final protocol).
    /// </summary>
    public interface IDetailedReportRowsContainer
    {
    }
}
