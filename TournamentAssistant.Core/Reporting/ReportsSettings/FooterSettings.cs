/*
 * Footer settings: a height and a template string on top of the inherited data source fields.
 */
namespace TournamentAssistant.Core.Reporting.ReportsSettings
{
    public class FooterSettings : DataSourceSettings
    {
        public int Height { get; set; }
        public string Template { get; set; }
    }
}
