using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage1
{
    /// <summary>
    /// The pattern sortition (draw and brackets): PatternSortitionViewModel, reloaded on each
    /// visit and saved when the page is left.
    /// </summary>
    public partial class PatternSortition : UserControl, IContent
    {
        public PatternSortition()
        {
            InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Leaving the page keeps the draw: every category is saved, without reloading.
            if (DataContext is ISaveableModel model)
            {
                model.SaveModel();
            }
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
        /// The brackets report the sportsmen picked for a swap on every click; the view model swaps
        /// them once two are picked.
        /// </summary>
        private void BracketControl_OnSwap(object sender, RoutedEventArgs e)
        {
            if (DataContext is PatternSortitionViewModel vm && e.OriginalSource is List<Guid> ids)
            {
                vm.SwapPeopleInBracket(ids);
            }
        }
    }
}
