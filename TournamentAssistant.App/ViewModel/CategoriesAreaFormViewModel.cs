/*
 * Holds a tournament's categories and splits them by their Area value into five per-area lists for
 * binding. Assigning Categories is the only step here that fills the area lists, and every
 * property setter raises a change notification through ViewModelBase. MoveCategories shifts chosen
 * categories from one list to another and then raises SelectedItemsChanged. The non-generic
 * interface members cast their arguments to TournamentCategory and hand off to the typed members.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TournamentAssistant.App.Infrastracture.Interfaces;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.ViewModel {
    /// <summary>
    /// The untyped members of ICategoriesAreaFormViewModel are implemented explicitly, so callers
    /// holding only IEnumerable or IList still reach the typed logic.
    /// </summary>
    public class CategoriesAreaFormViewModel
        : ViewModelBase, ICategoriesAreaFormViewModel {
        #region Private Fields

        private bool _yearBasedAge;
        private int _tournamentYear;
        /// <summary>
        /// The full set the area lists are filtered from; moving items between area lists does not
        /// change it.
        /// </summary>
        private ObservableCollection<TournamentCategory> _categories;
        private ObservableCollection<TournamentCategory> _areaOneCategories;
        private ObservableCollection<TournamentCategory> _areaTwoCategories;
        private ObservableCollection<TournamentCategory> _areaThreeCategories;
        private ObservableCollection<TournamentCategory> _areaForCategories;
        private ObservableCollection<TournamentCategory> _areaFiveCategories;

        #endregion

        #region Public Instance Property Bags

        public bool YearBasedAge {
            get {
                return _yearBasedAge;
            }
            set {
                _yearBasedAge = value;
                RaisePropertyChanged(() => YearBasedAge);
            }
        }

        public int TournamentYear {
            get {
                return _tournamentYear;
            }
            set {
                _tournamentYear = value;
                RaisePropertyChanged(() => TournamentYear);
            }
        }

        public ObservableCollection<TournamentCategory> Categories {
            get {
                return _categories;
            }
            // Must not be set to null, because Where throws on a null source. The Categories
            // notification fires before the area lists are rebuilt, so a handler for it still sees
            // the previous area lists.
            set {
                _categories = value;
                RaisePropertyChanged(() => Categories);

                // Each area list is rebuilt as a new collection from the snapshot, so edits made
                // to an area list are not written back into Categories. Gender sorts descending,
                // so within one MaxAge the higher Gender value comes first, then lighter MaxWeight
                // before heavier.
                // A category not yet on an area (0) is shown on area 1, and stored there.
                AreaOneCategories = new ObservableCollection<TournamentCategory>(
                    _categories.Where(c => c.Area == 1 || c.Area == 0)
                        .OrderBy(c => c.MaxAge)
                        .ThenByDescending(c => c.Gender)
                        .ThenBy(c => c.MaxWeight));
                AreaTwoCategories = new ObservableCollection<TournamentCategory>(
                    _categories.Where(c => c.Area == 2)
                        .OrderBy(c => c.MaxAge)
                        .ThenByDescending(c => c.Gender)
                        .ThenBy(c => c.MaxWeight));
                AreaThreeCategories = new ObservableCollection<TournamentCategory>(
                    _categories.Where(c => c.Area == 3)
                        .OrderBy(c => c.MaxAge)
                        .ThenByDescending(c => c.Gender)
                        .ThenBy(c => c.MaxWeight));
                AreaForCategories = new ObservableCollection<TournamentCategory>(
                    _categories.Where(c => c.Area == 4)
                        .OrderBy(c => c.MaxAge)
                        .ThenByDescending(c => c.Gender)
                        .ThenBy(c => c.MaxWeight));
                // Categories whose Area is outside 0 to 5 appear in no area list.
                AreaFiveCategories = new ObservableCollection<TournamentCategory>(
                    _categories.Where(c => c.Area == 5)
                        .OrderBy(c => c.MaxAge)
                        .ThenByDescending(c => c.Gender)
                        .ThenBy(c => c.MaxWeight));
            }
        }

        /// <summary>
        /// Assigning an area list directly skips the filter and sort done in the Categories setter,
        /// so the list is shown exactly as given.
        /// </summary>
        public ObservableCollection<TournamentCategory> AreaOneCategories {
            get {
                return _areaOneCategories;
            }
            set {
                _areaOneCategories = value;
                RaisePropertyChanged(() => AreaOneCategories);
            }
        }

        public ObservableCollection<TournamentCategory> AreaTwoCategories {
            get {
                return _areaTwoCategories;
            }
            set {
                _areaTwoCategories = value;
                RaisePropertyChanged(() => AreaTwoCategories);
            }
        }

        public ObservableCollection<TournamentCategory> AreaThreeCategories {
            get {
                return _areaThreeCategories;
            }
            set {
                _areaThreeCategories = value;
                RaisePropertyChanged(() => AreaThreeCategories);
            }
        }

        public ObservableCollection<TournamentCategory> AreaForCategories {
            get {
                return _areaForCategories;
            }
            set {
                _areaForCategories = value;
                RaisePropertyChanged(() => AreaForCategories);
            }
        }

        public ObservableCollection<TournamentCategory> AreaFiveCategories {
            get {
                return _areaFiveCategories;
            }
            set {
                _areaFiveCategories = value;
                RaisePropertyChanged(() => AreaFiveCategories);
            }
        }

        #endregion
        #region Event handling

        /// <summary>
        /// Raised only from MoveCategories, after the lists have been changed.
        /// </summary>
        public event EventHandler SelectedItemsChanged;

        /// <summary>
        /// Holds whatever was last assigned; through the interface it is a new List, so later edits
        /// to the caller's collection do not show here.
        /// </summary>
        public IEnumerable<TournamentCategory> SelectedCategories { get; set; }

        IEnumerable ICategoriesAreaFormViewModel.SelectedCategories {
            get => SelectedCategories;
            // Throws if value is null or holds an element that is not a TournamentCategory.
            set => SelectedCategories = value.Cast<TournamentCategory>().ToList();
        }

        void ICategoriesAreaFormViewModel.MoveCategories(IEnumerable categories, IList source, IList target) {
            // Cast is deferred, so a wrong element type only throws when MoveCategories calls
            // ToList.
            MoveCategories(categories.Cast<TournamentCategory>(), source, target);
        }
        #endregion

        /// <summary>
        /// All collection fields stay null until Categories is assigned, so bindings see null area
        /// lists before then.
        /// </summary>
        public CategoriesAreaFormViewModel() {

        }
        /// <summary>
        /// Works on any pair of lists, such as two area collections. Only list membership changes;
        /// the category's Area value is not updated here.
        /// </summary>
        public void MoveCategories(IEnumerable<TournamentCategory> categories, IList source, IList target) {
            // ToList takes a snapshot first, so categories may be the source list itself without
            // the removals breaking the loop. Example: categories {A, A, B}, source {A, C}: the
            // first A moves, the second A fails the Contains test, and B is skipped, leaving
            // source {C} and adding one A to target.
            foreach(var category in categories.ToList()) {
                if (source.Contains(category)) {
                    source.Remove(category);
                    target.Add(category);
                }
            }
            // Raised on every call, even when nothing moved or categories was empty.
            SelectedItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
