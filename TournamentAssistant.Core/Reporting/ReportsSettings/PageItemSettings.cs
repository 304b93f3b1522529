/*
 * Settings for one item section of a report, covering title text and styling, header, row and
 * footer templates with a height for each, and flags for a page break before the section and a
 * title on the first item.
 */
namespace TournamentAssistant.Core.Reporting.ReportsSettings
{
    public class PageItemSettings : DataSourceSettings
    {
        public string Title { get; set; }
        public string TitleAlignment { get; set; }
        public int TitleFontSize { get; set; }
        public int TitleHeight { get; set; }
        public int TopBotomMargin { get; set; } = 5;

        /// <summary>
        /// Order is a string here, not an integer.
        /// </summary>
        public string Order { get; set; }

        public string HeaderTemplate { get; set; }
        public int HeaderHeight { get; set; }

        public string RowTemplate { get; set; }
        public int RowHeight { get; set; }

        public string FooterTemplate { get; set; }
        public int FooterHeight { get; set; }

        public bool PageBreakBefore { get; set; }

        public bool TitleOnFirstItem { get; set; }

        /// <summary>
        /// Defaults are left-aligned title, font size 11 and title height 36; TopBotomMargin starts
        /// at 5 from its initializer.
        /// </summary>
        public PageItemSettings()
        {
            TitleAlignment = "Left";
            TitleFontSize = 11;
            TitleHeight = 36;
        }
    }
}
