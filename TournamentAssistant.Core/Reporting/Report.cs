/*
 * Describes a report's page size, margins, optional cover page template and its list of pages.
 */
using System.Collections.Generic;

namespace TournamentAssistant.Core.Reporting
{
    public class Report
    {
        public bool CoverPageVisible { get; set; }

        public string CoverPageTemplate { get; set; }

        public int PageHeight { get; set; }

        public int PageWidth { get; set; }

        public int PageLeftMargin { get; set; }

        public int PageTopMargin { get; set; }

        public int PageRightMargin { get; set; }

        public int PageBottomMargin { get; set; }

        public List<ReportPage> Pages { get; set; }

        /// <summary>
        /// Usable width is page width less both side margins, e.g. 210 - 10 - 15 = 185;
        /// ActualHeight works the same way, and neither is clamped, so oversized margins give a
        /// negative value.
        /// </summary>
        public int ActualWidth => PageWidth - PageLeftMargin - PageRightMargin;

        public int ActualHeight => PageHeight - PageTopMargin - PageBottomMargin;

        public Report()
        {
            Pages = new List<ReportPage>();
        }
    }
}
