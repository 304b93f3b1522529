/*
 * Backs a WPF page that lists the sportsmen entered in the tournament's individual pattern
 * assessment, each row showing its pattern category, coach, team, age and the gender totals.
 * ReloadViewModel reads the current tournament id from Application.Current.Properties and loads
 * the tournament with its pattern categories. It then calls LoadSportsmen, which fetches teams on
 * a BackgroundWorker and flattens them into ExtandedSportsman rows once the work completes.
 * Category changes come through UpdateSporsmanCategory, driven by a dialog, or MoveSportsman,
 * driven by a target row. Both write through TournamentService and depend on the _tournament and
 * _tournamentCategories fields, which ReloadViewModel must fill first.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class PatternCategoriesViewModel : ViewModelBase, IViewModel
    {
        #region ====  Initialization  ==============================================

        /// <summary>
        /// Reads only the tournament date and wires the commands. The tournament and its categories
        /// are not loaded here, so ReloadViewModel has to run before anything that reads
        /// _tournament. The "TournamentDate" and "TournamentId" application properties must already
        /// be set, because the unboxing casts need values of those exact types.
        /// </summary>
        public PatternCategoriesViewModel()
        {
            IsExpanded = true;

            _tournamentDate = (DateTime)Application.Current.Properties["TournamentDate"];
            var id = (Guid)Application.Current.Properties["TournamentId"];

            // Every command passes a can-execute of true, so the buttons stay enabled even before
            // a tournament is loaded.
            ReloadCommand = new RelayCommand(ReloadCommandExecute, () => true);
            SetCategoryGroupsCommand = new RelayCommand(SetCategoryGroupsCommandExecute, () => true);
            TournamentStatisticsCommand = new RelayCommand(TournamentStatisticsCommandExecute, () => true);
        }

        private void ReloadCommandExecute()
        {
            LoadSportsmen();
        }

        /// <summary>
        /// Opens the category grouping form as a modal child of the main window. The list is
        /// reloaded only when ShowDialog returns true; a false or null result (for example, the
        /// window was closed) leaves the current rows untouched.
        /// </summary>
        private void SetCategoryGroupsCommandExecute()
        {
            Window window = new CategoryForm();
            window.Owner = Application.Current.MainWindow;
            window.DataContext = new CategoryFormViewModel { TournamentId = _tournament.Id };

            var result = window.ShowDialog();
            if (result.HasValue && result.Value)
            {
                LoadSportsmen();
            }
        }

        /// <summary>
        /// Shows the statistics modally and does nothing with the result, because this form changes
        /// no rows here.
        /// </summary>
        private void TournamentStatisticsCommandExecute()
        {
            Window window = new TournamentStatisticsForm();
            window.Owner = Application.Current.MainWindow;
            window.DataContext = new TournamentStatisticsFormViewModel { TournamentId = _tournament.Id };
            window.ShowDialog();
        }

        /// <summary>
        /// Re-reads both application properties on each call, so switching tournaments elsewhere is
        /// picked up here. If the service returns no tournament, _tournamentCategories becomes null
        /// and IsActive turns false.
        /// </summary>
        public void ReloadViewModel()
        {
            _tournamentDate = (DateTime)Application.Current.Properties["TournamentDate"];
            var id = (Guid)Application.Current.Properties["TournamentId"];

            _tournament = TournamentService.GetTournamentWithCategories(id);
            _tournamentCategories = _tournament?.PatternCategories;
            LoadSportsmen();
        }
        #endregion

        #region ====  Load data execution  =========================================

        /// <summary>
        /// Reads the tournament id when the call is made, and the DoWork closure captures it.
        /// IsBusy stays true from here until the completion handler runs, whether the fetch
        /// succeeded or failed.
        /// </summary>
        private void LoadSportsmen()
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];

            IsBusy = true;

            var worker = new BackgroundWorker();
            NoRecordsFound = false;

            // DoWork runs off the UI thread. Any exception is stored as the result instead of
            // being thrown, so the completion handler always runs and can clear IsBusy.
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    ea.Result = TeamService.GetTournamentTeams(tournamentId, FormatAssessment.PatternIndividual);
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };

            worker.RunWorkerCompleted += (o, ea) =>
            {
                // An exception stored as the result fails this cast and gives null. The previous
                // Sportsmen collection is then kept, and NoRecordsFound stays false from the reset
                // above.
                var result = ea.Result as IEnumerable<Team>;

                if (result != null)
                {
                    var items = PopulatedExtendedInfo(result);

                    // Sorts by category minimum age, then weight order, then gender order
                    // descending, then category name and full name. Rows without a category have
                    // age order -1, so they come first. For example, an uncategorized row (-1)
                    // sorts ahead of one in a category with MinAge 12.
                    Sportsmen = new ObservableCollection<ExtandedSportsman>(items
                        .OrderBy(r => r.CategoryOrderAge)
                        .ThenBy(r => r.CategoryOrderWeight)
                        .ThenByDescending(r => r.CategoryOrderGender)
                        .ThenBy(r => r.PatternCategoryName)
                        .ThenBy(r => r.FullName)
                    );

                    SelectedSportsman = Sportsmen.FirstOrDefault();

                    NoRecordsFound = Sportsmen.Count == 0;
                    // Counts distinct category ids, and the rows without a category count as one
                    // group. For example, rows in categories A, A and B plus one without a
                    // category give 3.
                    CategoriesCount = items
                        .Select(c => c.TournamentPatternCategoryId)
                        .Distinct()
                        .Count();
                    IsExpanded = true;
                }

                IsBusy = false;
                // The worker is disposed inside its own completion handler, so each load creates a
                // fresh worker.
                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Turns teams into display rows. The coach is found among all team members by CoachId, and
        /// the team comes from that coach's TeamId. Age is measured against the tournament start
        /// date using its YearBasedAge setting. The category is resolved from
        /// _tournamentCategories.
        /// </summary>
        private IEnumerable<ExtandedSportsman> PopulatedExtendedInfo(IEnumerable<Team> list)
        {
            var team_members = list.SelectMany(t => t.TeamMembers).ToList();
            // Keeps only sportsmen with at least one assessment that is both active and confirmed.
            // The filter does not look at which assessment format that is.
            var sportsmen = list.SelectMany(
                                t => t.TeamMembers.SelectMany(
                                    c => c.Sportsmen.Where(
                                        s => s.TournamentFormatAssessments.Any(f => f.IsActive && f.Confirmed)
                                        )
                                    )
                                )
                            .ToList();

            var collection = new List<ExtandedSportsman>();
            foreach (var person in sportsmen)
            {
                var extended = SportsmanConverter.ToExtandedClient(person);

                // заполнение расширенной информации об участнике софревнований (команда, тренер, город и т.д.)
                var coach = team_members.FirstOrDefault(s => s.Id == extended.CoachId);
                extended.CoachName = coach?.ShortName;

                // With no matching coach, coach?.TeamId is null, so no team matches. TeamName and
                // TeamCity become null, and TeamId becomes Guid.Empty.
                var team = list.FirstOrDefault(s => s.Id == coach?.TeamId);
                extended.TeamName = team?.ShortName;
                extended.TeamCity = team?.City;

                extended.Age = GlobalHelper.CalculateAge(extended.DateOfBirth, _tournament.StartDate, _tournament.YearBasedAge);
                extended.TeamId = team?.Id ?? Guid.Empty;

                var category = _tournamentCategories.FirstOrDefault(c => c.Id == extended.TournamentPatternCategoryId);

                // A sportsman whose category id is not among the tournament's categories gets
                // placeholder values: the fixed name, Guid.Empty, age order -1 and gender order
                // 100. These values group such rows together when sorting.
                extended.CategoryName = category == null ? "КАТЕГОРИЯ НЕ ОПРЕДЕЛЕНА" : GlobalHelper.CompositePatternCategoryName(category, _tournament.YearBasedAge, _tournament.StartDate.Year, false);

                extended.CategoryId = category == null ? Guid.Empty : category.Id;
                extended.CategoryOrderAge = category == null ? -1 : category.MinAge;
                extended.CategoryOrderGender = category == null ? 100 : (int)category.Gender;

                collection.Add(extended);
            }

            return collection;
        }
        #endregion

        #region ====  Commands  ====================================================
        /// <summary>
        /// Does nothing unless a tournament is loaded. There are three cases. If categoryId names a
        /// known category other than the current one, the user confirms and the new category is
        /// stored. If it names the current category, nothing happens. If it is null or unknown and
        /// the sportsman currently has a category, the user confirms and the category is cleared.
        /// After each stored change the list is fully reloaded, which re-sorts the rows and
        /// recounts them.
        /// </summary>
        internal void UpdateSporsmanCategory(ExtandedSportsman item, Guid? categoryId)
        {
            if (IsActive)
            {
                var category = _tournamentCategories.FirstOrDefault(t => t.Id == categoryId);

                if (category != null)
                {
                    if (category.Id != item.TournamentPatternCategoryId)
                    {
                        Window window = new ChangeCategory();
                        window.Owner = Application.Current.MainWindow;
                        window.DataContext = new ChangeCategoryViewModel
                        {
                            Sportsman = item.FullName,
                            SourceCategory = item.CategoryName,
                            DestinationCategory = GlobalHelper.CompositePatternCategoryName(
                                                    category, _tournament.YearBasedAge,
                                                    _tournament.StartDate.Year, false)
                        };

                        var result = window.ShowDialog();
                        if (result.HasValue && result.Value)
                        {
                            TournamentService.SetTournamentPatternCategory(item.Id, category.Id);
                            LoadSportsmen();
                        }
                    }
                }
                else if (item.TournamentPatternCategoryId != null && item.TournamentPatternCategoryId != Guid.Empty)
                {
                    Window window = new ChangeCategory();
                    window.Owner = Application.Current.MainWindow;
                    window.DataContext = new ChangeCategoryViewModel
                    {
                        Sportsman = item.FullName,
                        SourceCategory = item.CategoryName,
                        DestinationCategory = "НЕ ОПРЕДЕЛЕНА"
                    };

                    var result = window.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        TournamentService.SetTournamentPatternCategory(item.Id, null);
                        LoadSportsmen();
                    }
                }
            }
        }

        /// <summary>
        /// toIndex is the position in Sportsmen of the row the selection was dropped on, and that
        /// row's category becomes the target. The row being moved is SelectedSportsman. Nothing
        /// happens if the target row has no known category or shares the selected row's category.
        /// </summary>
        internal void MoveSportsman(int toIndex)
        {
            if (IsActive)
            {
                var category = _tournamentCategories.FirstOrDefault(t => t.Id == Sportsmen[toIndex].TournamentPatternCategoryId);

                if (category != null && category.Id != SelectedSportsman.TournamentPatternCategoryId)
                {
                    var newCategoryName = GlobalHelper.CompositePatternCategoryName(
                                        category, _tournament.YearBasedAge,
                                        _tournament.StartDate.Year, false);

                    var message = new System.Text.StringBuilder();
                    message.AppendLine("Вы собираетесь переместить участника : '" + SelectedSportsman.FullName +
                                        "' в весовую категорию : '" + newCategoryName + "'");
                    message.AppendLine();

                    message.AppendLine("Будут потеряны данные сформированных турнирных таблиц для категорий:");
                    message.AppendLine("1. " + SelectedSportsman.CategoryName);
                    message.AppendLine("2. " + newCategoryName);

                    message.AppendLine();
                    message.AppendLine("Вы действительно хотите переместить спортсмена?");

                    // The move goes ahead only on an explicit Yes in the modal confirmation.
                    if (FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(message.ToString(), "Подтвердите действие", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        ChangePersonCategory(toIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the new pattern category, then changes the in-memory row and re-sorts it.
        /// </summary>
        private void ChangePersonCategory(int index)
        {
            var currentSportsmen = _sportsmen;

            // Indexing by IndexOf gives back the SelectedSportsman object itself, so the edits
            // below change the row already held in _sportsmen.
            var person = currentSportsmen[currentSportsmen.IndexOf(SelectedSportsman)];
            var category = _tournamentCategories.FirstOrDefault(t => t.Id == currentSportsmen[index].TournamentPatternCategoryId);

            // The category is stored before the in-memory row is changed. If the service call
            // throws, the row is left as it was.
            TournamentService.SetTournamentPatternCategory(person.Id, category.Id);

            person.CategoryName = GlobalHelper.CompositePatternCategoryName(
                                        category, _tournament.YearBasedAge,
                                        _tournament.StartDate.Year, false);

            // These fields are updated so the sort below and the displayed name match the new
            // category. Team, coach and weight order are left as loaded.
            person.TournamentPatternCategoryId = category.Id;
            person.CategoryId = category.Id;
            person.CategoryOrderAge = category.MinAge;
            person.CategoryOrderGender = (int)category.Gender;

            // Setting null first makes bindings drop the old collection. The setter then briefly
            // reports NoRecordsFound true and zero gender counts before the new collection
            // recomputes them.
            Sportsmen = null;
            // Sorts by gender order descending first, then OrderAgeCategory, age, weight and name,
            // an order unlike the one LoadSportsmen uses. The next reload restores the load order,
            // and CategoriesCount is not recounted here.
            Sportsmen = new ObservableCollection<ExtandedSportsman>(currentSportsmen
                        .OrderByDescending(r => r.CategoryOrderGender)
                        .ThenBy(r => r.OrderAgeCategory)
                        .ThenBy(r => r.CategoryOrderAge)
                        .ThenBy(r => r.CategoryOrderWeight)
                        .ThenBy(r => r.FullName)
                    );

            SelectedSportsman = Sportsmen.FirstOrDefault();

            NoRecordsFound = Sportsmen.Count == 0;
        }

        public RelayCommand ReloadCommand { get; private set; }

        public RelayCommand EditSportsmanCommand { get; private set; }

        public RelayCommand CollapseCommand { get; private set; }
        public RelayCommand ExpandCommand { get; private set; }
        public RelayCommand PrintCommand { get; private set; }
        public RelayCommand SetCategoryGroupsCommand { get; private set; }
        public RelayCommand TournamentStatisticsCommand { get; private set; }
        #endregion

        #region ====  Properties  =================================================

        private DateTime _tournamentDate;

        /// <summary>
        /// Set only by ReloadViewModel. Every category lookup, display name and age calculation in
        /// this class reads these two fields.
        /// </summary>
        private Tournament _tournament;
        private List<PatternCategory> _tournamentCategories;

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged(() => IsBusy); }
        }

        private bool _noRecordsFound;
        public bool NoRecordsFound
        {
            get { return _noRecordsFound; }
            set { _noRecordsFound = value; RaisePropertyChanged(() => NoRecordsFound); }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; RaisePropertyChanged(() => IsExpanded); }
        }

        private ObservableCollection<ExtandedSportsman> _sportsmen;
        /// <summary>
        /// Each assignment selects the first row and recomputes NoRecordsFound, Males and Females.
        /// For example, three male and two female rows give Males 3 and Females 2. A null
        /// collection gives zeros, and rows with any other gender are counted in neither total.
        /// </summary>
        public ObservableCollection<ExtandedSportsman> Sportsmen
        {
            get
            {
                return _sportsmen;
            }
            set
            {
                _sportsmen = value;
                RaisePropertyChanged(() => Sportsmen);

                if (_sportsmen != null)
                {
                    SelectedSportsman = _sportsmen.FirstOrDefault();
                }

                NoRecordsFound = _sportsmen == null || _sportsmen.Count == 0;
                Males = _sportsmen?.Count(s => s.Gender == Gender.Male) ?? 0;
                Females = _sportsmen?.Count(s => s.Gender == Gender.Female) ?? 0;
            }
        }

        private ExtandedSportsman _selectedSportsman;
        public ExtandedSportsman SelectedSportsman
        {
            get { return _selectedSportsman; }
            set { _selectedSportsman = value; RaisePropertyChanged(() => SelectedSportsman); }
        }

        private ExtandedSportsman _draggedSportsman;
        public ExtandedSportsman DraggedSportsman
        {
            get { return _draggedSportsman; }
            set { _draggedSportsman = value; RaisePropertyChanged(() => DraggedSportsman); }
        }

        private int _categoriesCount;
        public int CategoriesCount
        {
            get { return _categoriesCount; }
            set { _categoriesCount = value; RaisePropertyChanged(() => CategoriesCount); }
        }

        private int _males;
        public int Males
        {
            get { return _males; }
            set { _males = value; RaisePropertyChanged(() => Males); }
        }

        private int _females;
        public int Females
        {
            get { return _females; }
            set { _females = value; RaisePropertyChanged(() => Females); }
        }
        #endregion

        #region ====  IViewModel  =================================================

        /// <summary>
        /// Gates UpdateSporsmanCategory and MoveSportsman, both of which need a loaded tournament
        /// to resolve categories.
        /// </summary>
        public bool IsActive => _tournament != null;

        #endregion
    }
}
