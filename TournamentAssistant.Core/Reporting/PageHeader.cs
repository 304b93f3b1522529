/*
 * Holds a page header's height and its template string.
 */
namespace TournamentAssistant.Core.Reporting
{
    public class PageHeader
    {
        public int Height { get; set; }

        public string Template { get; set; }

        public PageHeader() { }
    }
}
