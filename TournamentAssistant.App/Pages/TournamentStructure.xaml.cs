/*
 * A page with no tab menu of its own: each navigation to it reloads the view model held in
 * DataContext, and the other navigation callbacks do nothing.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;
using UserControl = System.Windows.Controls.UserControl;

namespace TournamentAssistant.App.Pages
{
    public partial class TournamentStructure : UserControl, IContent
    {
        public TournamentStructure()
        {
            this.InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // The cast throws if DataContext holds an object that is not an IViewModel; a null
            // DataContext passes, and ?. then skips the reload.
            var viewModel = (IViewModel)DataContext;
            viewModel?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
