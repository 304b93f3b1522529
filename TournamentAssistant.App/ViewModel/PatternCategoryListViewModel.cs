/*
 * Lists a tournament's pattern categories and lets the view sort them by column. ReloadViewModel
 * reads the tournament id from application properties, loads the tournament with its categories
 * and replaces PatternCategories, sorted by gender then minimum age. SortCommand sorts through the
 * collection's default view, not the collection itself. Reloading clears the remembered sort
 * column, so the next sort starts ascending.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using TournamentAssistant.Core.Models;
using System.Collections.ObjectModel;
using TournamentAssistant.Core.Services;
using System.Windows.Data;
using System.Windows;
using System.Linq;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class PatternCategoryListViewModel : ViewModelBase, IViewModel
    {
        private Tournament _tournament;
        private Guid _tournamentId;
        private bool _isBusy;
        private bool _noRecordsFound;
        private ObservableCollection<PatternCategory> _patternCategories;
        private string _helpMessage; 

        /// <summary>
        /// The last sort column and direction are remembered so that repeated clicks on one column
        /// toggle its direction.
        /// </summary>
        private string _currentSortProperty;
        private ListSortDirection _currentSortDirection;

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool NoRecordsFound
        {
            get
            {
                return _noRecordsFound;
            }
            set
            {
                _noRecordsFound = value;
                RaisePropertyChanged(() => NoRecordsFound);
            }
        }

        public ObservableCollection<PatternCategory> PatternCategories
        {
            get
            {
                return _patternCategories;
            }
            set
            {
                // Null is ignored, so the previous list stays bound.
                if (value == null)
                    return;

                _patternCategories = value;
                RaisePropertyChanged(() => PatternCategories);
            }
        }

        public string HelpMessage
        {
            get
            {
                return _helpMessage;
            }
            set
            {
                _helpMessage = value;
                RaisePropertyChanged(() => HelpMessage);
            }
        }

        /// <summary>
        /// Команда сортировки данных
        /// </summary>
        public RelayCommand<string> SortCommand { get; private set; }

        /// <summary>
        /// Создает экземпляр класса <see cref="PatternCategoryListViewModel"/> 
        /// </summary>
        public PatternCategoryListViewModel()
        {
            SortCommand = new RelayCommand<string>(SortData, true); 
        }

        /// <summary>
        /// Метод сортировки данных
        /// </summary>
        /// <param name="propertyName">Наименование свойства, по которому выполняется сортировка</param>
        private void SortData(string propertyName)
        {
            // The same column flips direction and a new column starts ascending. Example: sorting
            // by Name, Name, then Gender gives Name ascending, Name descending, then Gender
            // ascending.
            if (_currentSortProperty == propertyName)
            {
                _currentSortDirection = _currentSortDirection == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }
            else
            {
                _currentSortProperty = propertyName;
                _currentSortDirection = ListSortDirection.Ascending;
            }

            // The default view is shared by bindings to this collection, so the view is re-sorted
            // while the underlying collection keeps its order. Old descriptions are cleared first,
            // so only one sort key ever applies.
            var view = CollectionViewSource.GetDefaultView(PatternCategories);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(propertyName, _currentSortDirection));
            view.Refresh();
        }

        /// <summary>
        /// Перегрузка модели
        /// </summary>
        public void ReloadViewModel()
        {
            // Unboxing a missing (null) entry to Guid throws, so the key must be set before
            // reloading.
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];

            _tournament = TournamentService.GetTournamentWithCategories(tournamentId);

            // Reset because the new collection's default view has no sort yet. Without the reset,
            // clicking the last sorted column would start descending.
            _currentSortProperty = null;
            PatternCategories = new ObservableCollection<PatternCategory>(_tournament.PatternCategories.OrderBy(c => c.Gender).ThenBy(c => c.MinAge));

            // True when the tournament has no pattern categories.
            NoRecordsFound = !(PatternCategories.Any());
        }
    }
}
