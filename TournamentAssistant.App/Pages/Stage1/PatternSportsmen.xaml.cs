using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.ViewModel;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.Pages.Stage1
{
    /// <summary>
    /// Pattern sportsmen grouped by their category: PatternCategoriesViewModel, reloaded on each
    /// visit. A sportsman row dragged onto another row or onto a category header is moved to that
    /// category by the view model, which asks for confirmation first.
    /// </summary>
    public partial class PatternSportsmen : UserControl, IContent
    {
        private Point _dragStart;

        public PatternSportsmen()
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

        private void SportsmenGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(null);
        }

        /// <summary>
        /// A drag starts once the pressed mouse has moved the system drag distance over a row.
        /// </summary>
        private void SportsmenGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || !(DataContext is PatternCategoriesViewModel vm))
            {
                return;
            }

            var delta = _dragStart - e.GetPosition(null);
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            if (ItemUnder(e.OriginalSource) is ExtandedSportsman sportsman)
            {
                vm.DraggedSportsman = sportsman;
                DragDrop.DoDragDrop(SportsmenGrid, sportsman, DragDropEffects.Move);
                vm.DraggedSportsman = null;
            }
        }

        /// <summary>
        /// The target category is that of the row dropped on, or of the first row of the group
        /// whose header was dropped on.
        /// </summary>
        private void SportsmenGrid_Drop(object sender, DragEventArgs e)
        {
            var target = ItemUnder(e.OriginalSource);
            if (target is CollectionViewGroup group)
            {
                target = group.Items.FirstOrDefault();
            }

            if (DataContext is PatternCategoriesViewModel vm &&
                e.Data.GetData(typeof(ExtandedSportsman)) is ExtandedSportsman dragged &&
                target is ExtandedSportsman to && to != dragged)
            {
                vm.UpdateSporsmanCategory(dragged, to.CategoryId);
            }
        }

        /// <summary>
        /// The sportsman of the row, or the group of the header, that holds the element under the
        /// mouse; null elsewhere (column headers, scroll bars).
        /// </summary>
        private static object ItemUnder(object source)
        {
            var element = source as DependencyObject;
            while (element != null)
            {
                if (element is DataGridRow || element is GroupItem)
                {
                    return ((FrameworkElement)element).DataContext;
                }

                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }
    }
}
