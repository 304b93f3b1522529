/*
 * A UserControl navigation page whose OnNavigatedTo reloads the IViewModel bound as DataContext;
 * the other three IContent callbacks are empty.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1
{
    /// <summary>
    /// Judge titles (positions of the jury) of the tournament: JudgeTitlesViewModel, reloaded on
    /// each visit.
    /// </summary>
    public partial class JudgeTitles : UserControl, IContent
    {
        public JudgeTitles()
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
            // Explicit cast, so a DataContext that is not an IViewModel fails here with an
            // exception, while a missing DataContext just skips the reload.
            var viewModel = (IViewModel)DataContext;
            viewModel?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
