using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1.Info
{
    /// <summary>
    /// The fight settings when the tournament has several formats: bracket settings, weight
    /// categories and termination reasons.
    /// </summary>
    public partial class FightsSettings : IContent
    {
        public FightsSettings()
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
            // The brackets tab reloads its own view model.
            Brackets.OnNavigatedTo(e);
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
