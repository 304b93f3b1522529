/*
 * A list page that casts DataContext to IViewModel and triggers a reload every time navigation
 * arrives, so each visit loads the data again.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1.Info
{
    /// <summary>
    /// The ways a fight can end (termination reasons): add, edit, delete.
    /// </summary>
    public partial class ReasonsList : IContent
    {
        public ReasonsList()
        {
            InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // Throws InvalidCastException if DataContext holds an object that is not an
            // IViewModel; null is let through.
            var dc = ((IViewModel)DataContext);
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
