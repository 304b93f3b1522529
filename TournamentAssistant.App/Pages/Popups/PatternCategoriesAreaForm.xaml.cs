using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TournamentAssistant.App.Infrastracture.Interfaces;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Distribution of categories over the five areas, pattern categories (PatternCategoriesAreaFormViewModel)
    /// or weight categories (CategoriesAreaFormViewModel). No view model closes this window, so its
    /// code-behind moves the selection through the view model and sets DialogResult.
    /// </summary>
    public partial class PatternCategoriesAreaForm : Window
    {
        public PatternCategoriesAreaForm()
        {
            InitializeComponent();
            // The opener sets DataContext after the constructor.
            DataContextChanged += OnDataContextChanged;
        }

        private ICategoriesAreaFormViewModel ViewModel => DataContext as ICategoriesAreaFormViewModel;

        /// <summary>
        /// The area lists in area order; a move button's Tag is an index into it.
        /// </summary>
        private ListBox[] AreaLists => new[] { AreaOneList, AreaTwoList, AreaThreeList, AreaForList, AreaFiveList };

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ICategoriesAreaFormViewModel oldViewModel)
            {
                oldViewModel.SelectedItemsChanged -= OnSelectedItemsChanged;
            }

            if (e.NewValue is ICategoriesAreaFormViewModel newViewModel)
            {
                newViewModel.SelectedItemsChanged += OnSelectedItemsChanged;
            }
        }

        /// <summary>
        /// The selection is the union of the five lists, so categories from several areas move
        /// together.
        /// </summary>
        private void AreaList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.SelectedCategories = AreaLists.SelectMany(l => l.SelectedItems.Cast<object>()).ToList();
            }
        }

        /// <summary>
        /// Moves the selection from every other area into the area of the pressed button;
        /// MoveCategories skips the categories that are not in the source list it is given.
        /// </summary>
        private void MoveHere_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.SelectedCategories == null)
            {
                return;
            }

            var targetList = AreaLists[int.Parse((string)((Button)sender).Tag)];
            var selected = ViewModel.SelectedCategories.Cast<object>().ToList();

            foreach (var sourceList in AreaLists.Where(l => l != targetList))
            {
                ViewModel.MoveCategories(selected, (IList)sourceList.ItemsSource, (IList)targetList.ItemsSource);
            }
        }

        /// <summary>
        /// After a move nothing stays selected, so the next move starts from a new choice.
        /// </summary>
        private void OnSelectedItemsChanged(object sender, EventArgs e)
        {
            foreach (var list in AreaLists)
            {
                list.UnselectAll();
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
