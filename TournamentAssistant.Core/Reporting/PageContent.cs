/*
 * Holds a page's content items plus its margins and the spacing between items.
 */
using System;
using System.Collections.Generic;

namespace TournamentAssistant.Core.Reporting
{
    public class PageContent : ICloneable
    {
        public List<ContentItem> ContentItems { get; set; }

        public int SpaceBetweenItems { get; set; }

        public int LeftMargin { get; set; }

        public int TopMargin { get; set; }

        public int RightMargin { get; set; }

        public int BottomMargin { get; set; }

        public PageContent()
        {
            ContentItems = new List<ContentItem>();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same ContentItems list and
        /// items with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
