// Stand-in for the FirstFloor.ModernUI library (not served by the package registry here).
// The page contract and the arguments passed to pages while navigating.
using System;

namespace FirstFloor.ModernUI.Windows
{
    using FirstFloor.ModernUI.Windows.Navigation;

    /// <summary>A page that wants to hear about navigation to and from it.</summary>
    public interface IContent
    {
        void OnFragmentNavigation(FragmentNavigationEventArgs e);

        void OnNavigatedFrom(NavigationEventArgs e);

        void OnNavigatedTo(NavigationEventArgs e);

        void OnNavigatingFrom(NavigatingCancelEventArgs e);
    }
}

namespace FirstFloor.ModernUI.Windows.Navigation
{
    public class FragmentNavigationEventArgs : EventArgs
    {
        /// <summary>The part of the uri after '#', or null when the uri has none.</summary>
        public string Fragment { get; set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        /// <summary>The uri navigated to.</summary>
        public Uri Source { get; set; }

        /// <summary>The page navigated to (null when navigating to no page).</summary>
        public object Content { get; set; }
    }

    public class NavigatingCancelEventArgs : EventArgs
    {
        /// <summary>The uri about to be navigated to.</summary>
        public Uri Source { get; set; }

        /// <summary>Set to true to stay on the current page.</summary>
        public bool Cancel { get; set; }
    }
}
