/*
 * Builds a menu tree: each link keeps its children in SubLinks, which the constructor sets to an
 * empty list so leaves enumerate without null checks.
 */
using System.Collections.Generic;

namespace TournamentAssistant.Core.Models
{
    public class MenuLink
    {
        public string Key { get; set; }

        public int State { get; set; }

        public string DisplayName { get; set; }

        public string Source { get; set; }

        public IEnumerable<MenuLink> SubLinks { get; set; }

        public MenuLink()
        {
            SubLinks = new List<MenuLink>();
        }
    }
}
