using System.Collections.Generic;

namespace TournamentAssistant.Core.Reporting.ReportsSettings
{
    /// <summary>
    /// A report definition as read by ReportManager.GetReportSettings: page size and margins,
    /// cover page, two headers, two footers and the pages.
    /// </summary>
    public class ReportSettings
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int LeftMargin { get; set; }
        public int TopMargin { get; set; }
        public int RightMargin { get; set; }
        public int BottomMargin { get; set; }

        public CoverPageSettings CoverPageSettings { get; set; }
        public HeaderSettings Header1 { get; set; }
        public HeaderSettings Header2 { get; set; }
        public FooterSettings Footer1 { get; set; }
        public FooterSettings Footer2 { get; set; }

        public List<PageSetting> Pages { get; set; } = new List<PageSetting>();
    }
}
