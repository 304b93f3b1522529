/*
 * Cover page settings: a visibility flag and a template string on top of the inherited data source
 * fields.
 */
namespace TournamentAssistant.Core.Reporting.ReportsSettings
{
    public class CoverPageSettings : DataSourceSettings
    {
        public bool IsVisible { get; set; }
        public string Template { get; set; }
    }
}
