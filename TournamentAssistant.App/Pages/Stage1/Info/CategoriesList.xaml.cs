using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1.Info
{
    /// <summary>
    /// The weight categories and, for the selected one, its tournament categories with their schema and
    /// area settings.
    /// </summary>
    public partial class CategoriesList : IContent
    {
        public CategoriesList()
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
            var dc = ((IViewModel)DataContext);
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
