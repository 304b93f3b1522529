using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1
{
    /// <summary>
    /// The weigh-in: FinalWeightingViewModel, reloaded on each visit.
    /// </summary>
    public partial class FinalWeighting : UserControl, IContent
    {
        public FinalWeighting()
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
            var viewModel = (IViewModel)DataContext;
            viewModel?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// A click on a column header sorts through the view model, which flips the direction on a
        /// second click of the same column.
        /// </summary>
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            ((FinalWeightingViewModel)DataContext).SortCommand.Execute(e.Column.SortMemberPath);
        }
    }
}
