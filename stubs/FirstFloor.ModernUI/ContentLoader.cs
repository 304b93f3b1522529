// Stand-in for the FirstFloor.ModernUI library (not served by the package registry here).
// Loads the page behind a uri; the default loader reads the compiled XAML of the application.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace FirstFloor.ModernUI.Windows
{
    public interface IContentLoader
    {
        Task<object> LoadContentAsync(Uri uri, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Loads a new instance of the page for a relative uri such as "/Pages/Home.xaml#2" with
    /// Application.LoadComponent; the fragment is not part of the page's address and is dropped.
    /// Runs on the calling (UI) thread.
    /// </summary>
    public class DefaultContentLoader : IContentLoader
    {
        public Task<object> LoadContentAsync(Uri uri, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var page = Application.LoadComponent(WithoutFragment(uri));
            return Task.FromResult(page);
        }

        internal static Uri WithoutFragment(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            return new Uri(uri.OriginalString.Split('#')[0], uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
        }

        /// <summary>The text after the first '#', or null when there is none.</summary>
        internal static string FragmentOf(Uri uri)
        {
            var text = uri?.OriginalString;
            var index = text == null ? -1 : text.IndexOf('#');
            return index < 0 ? null : text.Substring(index + 1);
        }
    }
}
