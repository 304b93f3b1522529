/*
 * One report page, with orientation, two headers, two footers, content, order and page number, a
 * height limit with the height used so far, and a StringBuilder that collects the page's content
 * text.
 */
using System.Text;

namespace TournamentAssistant.Core.Reporting
{
    public class ReportPage : System.ICloneable
    {
        public bool IsLandscape { get; set; }

        public PageHeader Header1 { get; set; }
        public PageHeader Header2 { get; set; }

        public PageFooter Footer1 { get; set; }
        public PageFooter Footer2 { get; set; }

        public PageContent Content { get; set; }

        public int Order { get; set; }
        public int PageNumber { get; set; }
        public int MaxPageHeight { get; set; }
        public int UsedHeight { get; set; }

        public StringBuilder ContentBuilder { get; set; }

        public string ContentTemplate
        {
            get
            {
                // Builds a new string from the builder on every read.
                return ContentBuilder.ToString();
            }
        }

        public ReportPage()
        {
            ContentBuilder = new StringBuilder();
        }

        public object Clone()
        {
            // Shallow copy: the clone shares ContentBuilder, the headers, the footers and Content
            // with the original, so appending to one page's builder changes both pages.
            return MemberwiseClone();
        }

    }
}
