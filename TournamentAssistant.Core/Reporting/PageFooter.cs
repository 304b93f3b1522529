/*
 * Holds a page footer's height and its template string.
 */
namespace TournamentAssistant.Core.Reporting
{
    public class PageFooter
    {
        public int Height { get; set; }

        public string Template { get; set; }

        public PageFooter() { }
    }
}
