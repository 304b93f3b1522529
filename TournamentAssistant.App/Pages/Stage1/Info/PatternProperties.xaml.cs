/*
 * A page that refreshes by calling ReloadViewModel on its DataContext each time navigation lands
 * on it; leaving the page or fragment navigation triggers nothing.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1.Info
{
    /// <summary>
    /// The tournament's pattern settings, read-only; the button opens the pattern settings window.
    /// </summary>
    public partial class PatternProperties : IContent
    {
        public PatternProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// IContent demands these four callbacks; only OnNavigatedTo does anything here.
        /// </summary>
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            var dc = ((IViewModel)DataContext);
            // The null-conditional call means nothing reloads before a DataContext is assigned.
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
