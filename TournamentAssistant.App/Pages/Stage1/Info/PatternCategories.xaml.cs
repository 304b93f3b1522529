/*
 * A ModernUI content page that implements IContent only to reload its view model whenever it is
 * navigated to; the leave and fragment callbacks are empty.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1.Info
{
    /// <summary>
    /// The tournament's pattern categories; the column headers sort the list.
    /// </summary>
    public partial class PatternCategories : IContent
    {
        public PatternCategories()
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
            // The reload runs only when DataContext is set; a DataContext that is not an
            // IViewModel makes this cast throw.
            var dc = ((IViewModel)DataContext);
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
