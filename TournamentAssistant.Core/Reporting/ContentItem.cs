/*
 * Plain settings holder for one block of report content: title, header, row and footer templates
 * with their heights, ordering and paging flags, plus a StringBuilder for the generated text.
 */
using System.Text;

namespace TournamentAssistant.Core.Reporting
{
    public class ContentItem
    {
        public string Title { get; set; }

        public string TitleAlignment { get; set; }

        public int TitleFontSize { get; set; }

        public int TitleHeight { get; set; }

        public int HeaderHeight { get; set; }

        public string HeaderTemplate { get; set; }

        public string RowTemplate { get; set; }

        public int RowHeight { get; set; }

        public int FooterHeight { get; set; }

        public string FooterTemplate { get; set; }

        public int RowsCount { get; set; }

        public string Order { get; set; }

        public int SubOrder { get; set; } = 1;

        public bool PageBreakBefore { get; set; }

        public int TopBotomMargin { get; set; }

        public bool TitleOnFirstItem { get; set; }

        public StringBuilder ContentBuilder { get; set; }

        /// <summary>
        /// Each instance starts with an empty ContentBuilder and a TopBotomMargin of 5, and its
        /// initializer sets SubOrder to 1.
        /// </summary>
        public ContentItem()
        {
            ContentBuilder = new StringBuilder();
            TopBotomMargin = 5;
        }
    }
}
