// Stand-in for the FirstFloor.ModernUI library (not served by the package registry here).
// The navigation shared by ModernWindow and ModernTab: shows the page for a uri and tells the
// pages (IContent) about it. Pages are kept per uri (without fragment) so a page keeps its state
// when it is shown again.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    internal class ModernFrame : ContentControl
    {
        private readonly Dictionary<string, object> pages = new Dictionary<string, object>();
        private int navigationCount;

        public IContentLoader ContentLoader { get; set; } = new DefaultContentLoader();

        public Uri Source { get; private set; }

        /// <summary>
        /// Shows the page for the uri (none for null). Returns false when the current page cancels
        /// in OnNavigatingFrom; the frame then stays where it is.
        /// </summary>
        public bool Navigate(Uri source)
        {
            var current = Content as IContent;
            var key = DefaultContentLoader.WithoutFragment(source)?.OriginalString;
            var fragment = DefaultContentLoader.FragmentOf(source);

            // The same page with another fragment: the page stays and only hears of the fragment.
            if (Content != null && key != null && fragment != null && key == DefaultContentLoader.WithoutFragment(Source)?.OriginalString)
            {
                Source = source;
                current?.OnFragmentNavigation(new FragmentNavigationEventArgs { Fragment = fragment });
                return true;
            }

            if (current != null)
            {
                var args = new NavigatingCancelEventArgs { Source = source };
                current.OnNavigatingFrom(args);
                if (args.Cancel)
                {
                    return false;
                }
            }

            Source = source;
            Show(source, key, fragment, ++navigationCount);
            return true;
        }

        private async void Show(Uri source, string key, string fragment, int navigation)
        {
            object page = null;
            if (key != null && !pages.TryGetValue(key, out page))
            {
                page = await ContentLoader.LoadContentAsync(source, CancellationToken.None);
                pages[key] = page;
            }

            // A later navigation started while this page was loading; that one wins.
            if (navigation != navigationCount)
            {
                return;
            }

            var old = Content as IContent;
            Content = page;
            var args = new NavigationEventArgs { Source = source, Content = page };
            old?.OnNavigatedFrom(args);
            if (page is IContent content)
            {
                content.OnNavigatedTo(args);
                if (fragment != null)
                {
                    content.OnFragmentNavigation(new FragmentNavigationEventArgs { Fragment = fragment });
                }
            }
        }
    }
}
