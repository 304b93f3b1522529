using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages
{
    /// <summary>
    /// Teams of the tournament and their members; the view model loads them on each visit.
    /// </summary>
    public partial class Teams : UserControl, IContent
    {
        public Teams()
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
            var dc = (IViewModel)DataContext;
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
