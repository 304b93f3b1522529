/*
 * A tab menu page that reloads the view model held in DataContext each time it is navigated to and
 * selects its first tab. It clears that selection when navigated away from.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Linq;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;
using UserControl = System.Windows.Controls.UserControl;

namespace TournamentAssistant.App.Pages
{
    public partial class CategoriesMenu : UserControl, IContent
    {
        public CategoriesMenu()
        {
            this.InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Clearing here means the first-tab selection in OnNavigatedTo assigns a new value
            // rather than the one already held.
            this.menuTab.SelectedSource = null;
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            var viewModel = (IViewModel)DataContext;
            viewModel?.ReloadViewModel();
            // With no links, FirstOrDefault and ?. leave the selection null.
            this.menuTab.SelectedSource = this.menuTab.Links.FirstOrDefault()?.Source;
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
