using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1.Info
{
    /// <summary>
    /// The pattern settings when the tournament has several formats (also used for breaking and
    /// special technique): the pattern settings and the pattern categories.
    /// </summary>
    public partial class PatternSettings : IContent
    {
        public PatternSettings()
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
            // The categories tab reloads its own view model.
            Categories.OnNavigatedTo(e);
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
