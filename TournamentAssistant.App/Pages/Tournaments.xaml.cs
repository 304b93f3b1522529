/*
 * A page that reloads its IViewModel each time it is navigated to; the remaining IContent methods
 * are empty stubs required by the interface.
 */
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages
{
    /// <summary>
    /// The first screen: the local tournaments, reloaded on every visit.
    /// </summary>
    public partial class Tournaments : UserControl, IContent
    {
        public Tournaments()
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
            // If DataContext is null nothing reloads; an object of another type makes this cast
            // throw.
            var dc = (IViewModel)DataContext;
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
