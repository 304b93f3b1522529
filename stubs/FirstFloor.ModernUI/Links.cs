// Stand-in for the FirstFloor.ModernUI library (not served by the package registry here).
// The menu entries: a link to a page, a named group of links, and their collections.
using System;
using System.Collections.ObjectModel;

namespace FirstFloor.ModernUI.Presentation
{
    public class Link
    {
        public string DisplayName { get; set; }

        public Uri Source { get; set; }
    }

    public class LinkCollection : ObservableCollection<Link>
    {
    }

    public class LinkGroup
    {
        public string DisplayName { get; set; }

        public string GroupKey { get; set; }

        public LinkCollection Links { get; } = new LinkCollection();
    }

    public class LinkGroupCollection : ObservableCollection<LinkGroup>
    {
    }
}
