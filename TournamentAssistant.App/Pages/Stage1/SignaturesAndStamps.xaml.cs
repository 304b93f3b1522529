/*
 * A page whose navigation hook refreshes the bound view model on each arrival, through the
 * IViewModel it expects in DataContext; the fragment, leaving and left callbacks are empty.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1
{
    /// <summary>
    /// Judge and secretary signatures and the stamp for the reports: SignaturesAndStampsViewModel,
    /// reloaded on each visit.
    /// </summary>
    public partial class SignaturesAndStamps : UserControl, IContent
    {
        public SignaturesAndStamps()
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
            // A cast rather than "as": a wrong DataContext type surfaces as an exception here
            // instead of a silent skip.
            var viewModel = (IViewModel)DataContext;
            viewModel?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
