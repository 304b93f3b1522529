/*
 * Shows one tournament's weight categories, the tournament categories of the chosen weight
 * category, and the tournament's fight termination reasons, and opens modal forms to edit them.
 * ReloadViewModel reads the tournament id from the application properties and loads the
 * tournament; the commands use that state, so it must run first. Assigning WeightCategories
 * selects its first entry, and each SelectedCategory assignment queries TournamentService again
 * and rebuilds TournamentCategories, which the category commands use as their refresh by
 * reassigning SelectedCategory to itself. Reason edits change the local collection, while deletion
 * and category changes go through the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;
using System.Collections.ObjectModel;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class FightSettingsViewModel : ViewModelBase, IViewModel
    {
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        public bool NoRecordsFound
        {
            get => _noRecordsFound;
            set
            {
                _noRecordsFound = value;
                RaisePropertyChanged(() => NoRecordsFound);
            }
        }
        /// <summary>
        /// A null list leaves SelectedCategory and TournamentCategories as they were.
        /// </summary>
        public ObservableCollection<WeightCategory> WeightCategories
        {
            get => _weightCategories;
            set
            {
                _weightCategories = value;
                RaisePropertyChanged(() => WeightCategories);
                // Selecting the first category here also loads its tournament categories through
                // the SelectedCategory setter, so assigning a new list always refreshes the lower
                // grid; an empty list empties it.
                if (_weightCategories != null)
                {
                    SelectedCategory = _weightCategories.FirstOrDefault();
                    if (SelectedCategory == null)
                        TournamentCategories = new ObservableCollection<TournamentCategory>();
                }
            }
        }

        /// <summary>
        /// Setting null clears the selection but keeps the last loaded TournamentCategories, since
        /// the reload only runs for a non-null value.
        /// </summary>
        public WeightCategory SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                _selectedCategory = value;
                RaisePropertyChanged(() => SelectedCategory);
                if (_selectedCategory != null)
                {
                    // Reloads the categories, with their people and schema, from the service on
                    // every selection change and keeps only categories of the chosen weight
                    // category, sorted by gender, then minimum age, then maximum weight.
                    var categories = TournamentService.GetTournamentCategories(_tournamentId).Where(c => c.WeightCategoryId == _selectedCategory.Id).OrderBy(c => c.Gender).ThenBy(c => c.MinAge).ThenBy(c => c.MaxWeight);
                    // A new collection replaces the old one rather than being filled in place, so
                    // a single PropertyChanged on TournamentCategories announces the whole new
                    // list.
                    TournamentCategories = new ObservableCollection<TournamentCategory>(categories);
                }
            }
        }

        public ObservableCollection<TournamentCategory> TournamentCategories
        {
            get => _tournamentCategories;
            set
            {
                _tournamentCategories = value;
                RaisePropertyChanged(() => TournamentCategories);
            }
        }

        public TournamentCategory SelectedTournamentCategory
        {
            get => _selectedTournamentCategory;
            set
            {
                _selectedTournamentCategory = value;
                RaisePropertyChanged(() => SelectedTournamentCategory);
            }
        }

        public string HelpMessage
        {
            get => _helpMessage;
            set
            {
                _helpMessage = value;
                RaisePropertyChanged(() => HelpMessage);
            }
        }

        private DateTime _tournamentDate;
        /// <summary>
        /// Loaded by ReloadViewModel; the add, distribute and category settings commands read Id,
        /// UseManualSortition, BracketGenerationType, YearBasedAge and StartDate from it.
        /// </summary>
        private Tournament _tournament;
        /// <summary>
        /// Comes from Application.Current.Properties["TournamentId"] and keys the tournament-wide
        /// service queries in this class.
        /// </summary>
        private Guid _tournamentId;
        private bool _isBusy;
        private bool _noRecordsFound;
        private ObservableCollection<WeightCategory> _weightCategories;
        private WeightCategory _selectedCategory;
        private ObservableCollection<TournamentCategory> _tournamentCategories;
        private TournamentCategory _selectedTournamentCategory;
        private string _helpMessage;

        #region Причины завершения поединка

        public bool NoReasonRecordsFound
        {
            get => _noReasonRecordsFound;
            set
            {
                _noReasonRecordsFound = value;
                RaisePropertyChanged(() => NoReasonRecordsFound);
            }
        }

        /// <summary>
        /// Selects the first reason of a non-null list and recomputes NoReasonRecordsFound; a null
        /// list leaves SelectedReason as it was but sets the flag to true, as an empty one does.
        /// </summary>
        public ObservableCollection<TerminationReason> TerminationReasons
        {
            get => _terminationReasons;
            set
            {
                _terminationReasons = value;
                RaisePropertyChanged(() => TerminationReasons);
                if (_terminationReasons != null)
                {
                    SelectedReason = _terminationReasons.FirstOrDefault();
                }
                NoReasonRecordsFound = _terminationReasons == null || !_terminationReasons.Any();
            }
        }

        public TerminationReason SelectedReason
        {
            get => _selectedReason;
            set
            {
                _selectedReason = value;
                RaisePropertyChanged(() => SelectedReason);
            }
        }

        public string ReasonHelpMessage
        {
            get => _reasonHelpMessage;
            set
            {
                _reasonHelpMessage = value;
                RaisePropertyChanged(() => ReasonHelpMessage);
            }
        }

        private ObservableCollection<TerminationReason> _terminationReasons;
        private TerminationReason _selectedReason;
        private string _reasonHelpMessage;
        private bool _noReasonRecordsFound;

        #endregion

        public RelayCommand ReloadReasonsCommand { get; private set; }

        public RelayCommand DeleteReasonCommand { get; private set; }

        public RelayCommand AddReasonCommand { get; private set; }
        public RelayCommand EditReasonCommand { get; private set; }

        public RelayCommand CategorySettingsCommand { get; private set; }
        public RelayCommand DistributeCategoriesCommand { get; private set; }

        /// <summary>
        /// Edit needs a selected reason, delete also needs its Order above zero (so a reason with
        /// Order 0 or less can't be deleted), and category settings need a selected tournament
        /// category; the other three are always enabled.
        /// </summary>
        public FightSettingsViewModel()
        {
            this.ReloadReasonsCommand = new RelayCommand(this.ReloadReasonsCommandExecute, () => true, false);
            this.AddReasonCommand = new RelayCommand(this.AddReasonCommandExecute, () => true, false);
            this.EditReasonCommand = new RelayCommand(this.EditReasonCommandExecute, () => SelectedReason != null, false);
            this.DeleteReasonCommand = new RelayCommand(this.DeleteReasonCommandExecute, () => SelectedReason != null && SelectedReason.Order > 0, false);
            this.CategorySettingsCommand = new RelayCommand(this.CategorySettingsCommandExecute, () => SelectedTournamentCategory != null, false);
            this.DistributeCategoriesCommand = new RelayCommand(this.DistributeCategoriesCommandExecute, () => true, false);
        }

        /// <summary>
        /// Weight categories are assigned before reasons, so the first weight category is selected
        /// and its tournament categories loaded during this call; reasons are shown in ascending
        /// Order.
        /// </summary>
        public void ReloadViewModel()
        {
            _tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            _tournament = TournamentService.GetTournamentWithExtraInfo(_tournamentId);

            WeightCategories = new ObservableCollection<WeightCategory>(_tournament.WeightCategories);
            TerminationReasons = new ObservableCollection<TerminationReason>(_tournament.TerminationReasons.OrderBy(s => s.Order));

            // Checked after the setter ran, so an empty tournament shows the no-records state
            // together with an empty lower grid.
            NoRecordsFound = !WeightCategories.Any();
        }

        /// <summary>
        /// Reloads the whole view model, so weight and tournament categories are fetched again
        /// along with the reasons, and both selections fall back to the first entries.
        /// </summary>
        private void ReloadReasonsCommandExecute()
        {
            ReloadViewModel();
        }

        private void AddReasonCommandExecute()
        {
            // The next order is one past the highest, not the count: orders 1, 2, 5 give 6; an
            // empty list gives 1.
            var newOrder = TerminationReasons.Count > 0 ? TerminationReasons.Max(t => t.Order) + 1 : 1;
            var editForm = new TerminationReasonForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new TerminationReasonFormViewModel() { TerminationReason = new TerminationReason { TournamentId = _tournament.Id, Order = newOrder } }
            };

            // ShowDialog returns a nullable bool; only an explicit true applies the result, so
            // cancelling or closing the form changes nothing here.
            var result = editForm.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // The form's view model holds the reason it edited; this method only adds it to
                // the local list and selects it, without calling the service.
                var terminationReason = ((TerminationReasonFormViewModel)editForm.DataContext).TerminationReason;
                if (TerminationReasons == null)
                {
                    TerminationReasons = new ObservableCollection<TerminationReason>();
                }
                TerminationReasons.Add(terminationReason);
                SelectedReason = terminationReason;
                NoReasonRecordsFound = false;
            }
        }

        /// <summary>
        /// The form edits a clone, so cancelling leaves the listed reason untouched; on success
        /// five fields are copied back onto the selected instance, which keeps its own Id.
        /// </summary>
        private void EditReasonCommandExecute()
        {
            var editTerminationReasonForm = new TerminationReasonForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new TerminationReasonFormViewModel()
                {
                    TerminationReason = (TerminationReason)SelectedReason.Clone()
                }
            };
            var result = editTerminationReasonForm.ShowDialog();
            if (result.HasValue && result.Value)
            {
                var vm = (TerminationReasonFormViewModel)editTerminationReasonForm.DataContext;
                var updatedReason = vm.TerminationReason;

                SelectedReason.Name = updatedReason.Name;
                SelectedReason.ShortName = updatedReason.ShortName;
                SelectedReason.Code = updatedReason.Code;
                SelectedReason.Score = updatedReason.Score;
                SelectedReason.Order = updatedReason.Order;

                // Re-sorting by Order: the null assignment sets NoReasonRecordsFound true, then
                // the new sorted collection selects its first item and resets the flag, so the
                // edited reason is looked up again by Id to restore the selection.
                var tempReasons = TerminationReasons.ToList();

                TerminationReasons = null;
                TerminationReasons = new ObservableCollection<TerminationReason>(tempReasons.OrderBy(r => r.Order));

                // SingleOrDefault throws if two reasons share this Id and gives null if none has
                // it.
                SelectedReason = TerminationReasons.SingleOrDefault(t => t.Id == updatedReason.Id);
            }
        }

        /// <summary>
        /// Opens the category settings form for the selected tournament category; on success it
        /// either redraws and saves the whole category when the execution schema changed, or stores
        /// only the new area.
        /// </summary>
        private void CategorySettingsCommandExecute()
        {
            var settingsForm = new CategorySettings
            {
                Owner = Application.Current.MainWindow,
                DataContext = new CategorySettingsViewModel { Category = SelectedTournamentCategory }
            };
            var result = settingsForm.ShowDialog();
            if (result.HasValue && result.Value)
            {
                var vm = (CategorySettingsViewModel)settingsForm.DataContext;
                // Another schema needs another draw, as the form warns: the category is drawn again
                // with its admitted people (with nobody admitted, only the schema is stored) and
                // saved with its area.
                var category = vm.SelectedSchema == SelectedTournamentCategory.BracketsInfo.ExecutionSchema ? null
                    : TournamentService.GetActiveTournamentCategories(_tournamentId).FirstOrDefault(c => c.Id == SelectedTournamentCategory.Id) ?? SelectedTournamentCategory;
                if (category != null)
                {
                    category.Area = vm.Area;
                    category.BracketsInfo.ExecutionSchema = vm.SelectedSchema;
                    // The draw: numbers 1..n in random order, or in the manual draw's order.
                    var random = new Random(DateTime.Now.Millisecond);
                    category.BracketsInfo.SportsmenInfo = _tournament.UseManualSortition
                        ? category.BracketsInfo.SportsmenInfo.OrderBy(s => s.ManualSortition).ToList()
                        : category.BracketsInfo.SportsmenInfo.OrderBy(s => random.Next()).ToList();
                    // Numbers follow the new order: with four people the first becomes 1 and the
                    // last 4.
                    for (int i = 0; i < category.BracketsInfo.SportsmenInfo.Count; i++)
                    {
                        category.BracketsInfo.SportsmenInfo[i].SortitionNumber = i + 1;
                    }
                    // Bracket binding and execution order run only after the list is reordered and
                    // numbered, and the category is saved after both.
                    BracketsHelper.BindInitialBrackets(category, _tournament.BracketGenerationType, vm.SelectedSchema, _tournament.UseManualSortition);
                    BracketsHelper.SetExecutionOrder(category);
                    TournamentService.SaveTournamentCategory(category);
                }
                else
                {
                    TournamentService.UpdateCategoryArea(SelectedTournamentCategory.Id, vm.Area);
                }
                // Setting the same weight category again reloads its tournament categories.
                SelectedCategory = SelectedCategory;
            }
        }

        /// <summary>
        /// Loads every category of the tournament, lets the user place them on five areas, and
        /// writes back only the categories whose area changed.
        /// </summary>
        private void DistributeCategoriesCommandExecute()
        {
            var categories = TournamentService.GetTournamentWithCategories(_tournamentId).TournamentCategorys;
            var areaForm = new PatternCategoriesAreaForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new CategoriesAreaFormViewModel
                {
                    Categories = new ObservableCollection<TournamentCategory>(categories),
                    YearBasedAge = _tournament.YearBasedAge,
                    TournamentYear = _tournament.StartDate.Year
                }
            };
            var result = areaForm.ShowDialog();
            if (result.HasValue && result.Value)
            {
                var vm = (CategoriesAreaFormViewModel)areaForm.DataContext;
                // Index i holds the categories for area i + 1, so areas[0] is area 1 and areas[4]
                // is area 5.
                var areas = new[] { vm.AreaOneCategories, vm.AreaTwoCategories, vm.AreaThreeCategories, vm.AreaForCategories, vm.AreaFiveCategories };
                for (var i = 0; i < areas.Length; i++)
                {
                    // A moved category still carries its old Area, so only those are written.
                    foreach (var category in areas[i].Where(c => c.Area != i + 1))
                    {
                        // Example: a category in areas[0] whose Area is 2 is updated to 1; one
                        // that already has Area 1 is skipped.
                        TournamentService.UpdateCategoryArea(category.Id, i + 1);
                    }
                }
                // Reloads the visible tournament categories so the new areas show.
                SelectedCategory = SelectedCategory;
            }
        }

        /// <summary>
        /// Deletes the selected reason after confirmation; the local list changes only when the
        /// service reports success, and the first remaining reason then becomes selected.
        /// </summary>
        private void DeleteReasonCommandExecute()
        {
            Window modalWnd = new Confirmation
            {
                Owner = Application.Current.MainWindow,
                DataContext = new ConfirmationViewModel
                {
                    Question = "Вы собираетесь удалить тип завершения поединка",
                    Description = SelectedReason?.Name
                }
            };
            var result = modalWnd.ShowDialog();

            if (result.HasValue && result.Value)
            {
                if (TournamentService.DeleteTerminationReason(SelectedReason.Id))
                {
                    TerminationReasons.Remove(SelectedReason);
                    SelectedReason = TerminationReasons.FirstOrDefault();
                    NoReasonRecordsFound = TerminationReasons.Count == 0;
                }
            }
        }
    }
}
