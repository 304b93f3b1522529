/*
 * A navigation page that does its only work on arrival: OnNavigatedTo asks the IViewModel in
 * DataContext to reload, so each visit shows freshly loaded settings.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1.Info
{
    /// <summary>
    /// The tournament's bracket settings (fights), read-only; the button opens the settings window.
    /// </summary>
    public partial class BracketsSettings : IContent
    {
        public BracketsSettings()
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
            // A hard cast: a DataContext of another type throws here, while a null one passes and
            // the reload is skipped.
            var dc = ((IViewModel)DataContext);
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
