/*
 * Holds pattern categories for a tournament and splits them into five area lists for binding.
 * Setting Categories fills each area list with the categories whose Area is 1 to 5, sorted by
 * MaxAge and then by Gender descending, and raises a change notification for each list.
 * MoveCategories moves items between two lists the view passes in and then raises
 * SelectedItemsChanged. The untyped interface members cast their input to PatternCategory and hand
 * off to the typed members. YearBasedAge and TournamentYear only store their value and raise a
 * change notification.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using TournamentAssistant.App.Infrastracture.Interfaces;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    public class PatternCategoriesAreaFormViewModel : ViewModelBase, ICategoriesAreaFormViewModel
    {
        private bool _yearBasedAge;
        private int _tournamentYear;
        /// <summary>
        /// The full list the area lists are built from. They are rebuilt only when Categories is
        /// assigned, so later edits to this collection do not reach them.
        /// </summary>
        private ObservableCollection<PatternCategory> _categories;
        private ObservableCollection<PatternCategory> _areaOneCategories;
        private ObservableCollection<PatternCategory> _areaTwoCategories;
        private ObservableCollection<PatternCategory> _areaThreeCategories;
        private ObservableCollection<PatternCategory> _areaForCategories;
        private ObservableCollection<PatternCategory> _areaFiveCategories;

        public bool YearBasedAge
        {
            get => _yearBasedAge;

            set
            {
                _yearBasedAge = value;
                RaisePropertyChanged(() => YearBasedAge);
            }
        }

        public int TournamentYear
        {
            get => _tournamentYear;

            set
            {
                _tournamentYear = value;
                RaisePropertyChanged(() => TournamentYear);
            }
        }

        /// <summary>
        /// Raised at the end of every MoveCategories call.
        /// </summary>
        public event System.EventHandler SelectedItemsChanged;

        /// <summary>
        /// Has no change notification, so the view is not told when this value is replaced.
        /// </summary>
        public IEnumerable<PatternCategory> SelectedCategories { get; set; }

        IEnumerable ICategoriesAreaFormViewModel.SelectedCategories
        {
            get => SelectedCategories;
            // Copies the input into a new list. A null value throws ArgumentNullException, and an
            // element that is not a PatternCategory throws InvalidCastException when ToList runs.
            set => SelectedCategories = value.Cast<PatternCategory>().ToList();
        }

        void ICategoriesAreaFormViewModel.MoveCategories(IEnumerable categories, IList source, IList target)
        {
            MoveCategories(categories.Cast<PatternCategory>(), source, target);
        }

        public ObservableCollection<PatternCategory> Categories
        {
            get => _categories;
            set
            {
                _categories = value;

                RaisePropertyChanged(() => Categories);

                // For example, area 1 categories with MaxAge 10 and 8 come out as 8 then 10. Equal
                // MaxAge values put the higher Gender value first. A category whose Area is
                // outside 1 to 5 lands in none of the area lists. A null value throws from Where
                // after the Categories notification has already been raised.
                AreaOneCategories = new ObservableCollection<PatternCategory>(_categories
                    .Where(c => c.Area == 1)
                    .OrderBy(c => c.MaxAge).ThenByDescending(c => c.Gender));

                AreaTwoCategories = new ObservableCollection<PatternCategory>(_categories
                    .Where(c => c.Area == 2)
                    .OrderBy(c => c.MaxAge).ThenByDescending(c => c.Gender));

                AreaThreeCategories = new ObservableCollection<PatternCategory>(_categories
                    .Where(c => c.Area == 3)
                    .OrderBy(c => c.MaxAge).ThenByDescending(c => c.Gender));

                AreaForCategories = new ObservableCollection<PatternCategory>(_categories
                    .Where(c => c.Area == 4)
                    .OrderBy(c => c.MaxAge).ThenByDescending(c => c.Gender));

                AreaFiveCategories = new ObservableCollection<PatternCategory>(_categories
                    .Where(c => c.Area == 5)
                    .OrderBy(c => c.MaxAge).ThenByDescending(c => c.Gender));
            }
        }

        public ObservableCollection<PatternCategory> AreaOneCategories
        {
            get => _areaOneCategories;

            set
            {
                _areaOneCategories = value;
                RaisePropertyChanged(() => AreaOneCategories);
            }
        }

        public ObservableCollection<PatternCategory> AreaTwoCategories
        {
            get => _areaTwoCategories;

            set
            {
                _areaTwoCategories = value;
                RaisePropertyChanged(() => AreaTwoCategories);
            }
        }

        public ObservableCollection<PatternCategory> AreaThreeCategories
        {
            get => _areaThreeCategories;

            set
            {
                _areaThreeCategories = value;
                RaisePropertyChanged(() => AreaThreeCategories);
            }
        }

        public ObservableCollection<PatternCategory> AreaForCategories
        {
            get => _areaForCategories;

            set
            {
                _areaForCategories = value;
                RaisePropertyChanged(() => AreaForCategories);
            }
        }

        public ObservableCollection<PatternCategory> AreaFiveCategories
        {
            get => _areaFiveCategories;

            set
            {
                _areaFiveCategories = value;
                RaisePropertyChanged(() => AreaFiveCategories);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PatternCategoriesAreaFormViewModel class.
        /// </summary>
        public PatternCategoriesAreaFormViewModel()
        {

        }

        public void MoveCategories(IEnumerable<PatternCategory> categories, IList source, IList target)
        {
            // ToList takes a snapshot first, so removing items from source cannot break the loop
            // when categories is drawn from source. A category not found in source is skipped. A
            // duplicate entry moves only as many times as source still holds it.
            foreach (var category in categories.ToList())
            {
                if (source.Contains(category))
                {
                    source.Remove(category);
                    target.Add(category);
                }
            }

            // Raised even when no category was moved, so listeners should reread the selection
            // rather than assume something changed.
            SelectedItemsChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
