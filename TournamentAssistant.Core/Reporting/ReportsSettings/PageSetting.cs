using System.Collections.Generic;

namespace TournamentAssistant.Core.Reporting.ReportsSettings
{
    /// <summary>
    /// One page of a report definition and the items laid out on it.
    /// </summary>
    public class PageSetting
    {
        public int LeftMargin { get; set; }
        public int TopMargin { get; set; }
        public int RightMargin { get; set; }
        public int BottomMargin { get; set; }
        public int SpaceBetweenItems { get; set; }
        public bool IsLandscape { get; set; }
        public int Order { get; set; }

        public List<PageItemSettings> PageItems { get; set; } = new List<PageItemSettings>();
    }
}
