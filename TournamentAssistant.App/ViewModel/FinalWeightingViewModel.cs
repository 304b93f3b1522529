/*
 * Drives the final weigh-in screen for the current tournament. It loads every team with its
 * coaches and sportsmen in the background, flattens them into a sortable list of sportsman rows,
 * and narrows that list first by competition format and then by either team or age and weight
 * category. ReloadViewModel must run first: it reads the tournament id and date from application
 * properties, fetches the tournament and its categories, builds the format choices and starts the
 * first load. Selection setters cascade: a format choice switches between team and category mode,
 * which rebuilds the team or age list; the first age entry then fixes the weight list, and each
 * final selection re-runs the filter. Batch commands confirm or withdraw admission for exactly the
 * rows currently listed, while the edit command opens a form for one sportsman and splices the
 * result back into the list.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using FirstFloor.ModernUI.Windows.Controls;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.App.Views;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using TournamentAssistant.Core.Converters;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// ReloadViewModel must be called before any command or selection setter that reads
    /// _tournament, which stays null until then.
    /// </summary>
    public class FinalWeightingViewModel : ViewModelBase, IViewModel
    {
        #region Backing Fields

        /// <summary>
        /// Taken from application properties and only handed on to the sportsman form; row ages are
        /// computed from _tournament.StartDate instead.
        /// </summary>
        private DateTime _tournamentDate;
        private Tournament _tournament;
        /// <summary>
        /// Category lists of the loaded tournament. The age and weight choices are derived from
        /// _tournamentCategories, and both lists resolve the category names shown on each row.
        /// </summary>
        private List<TournamentCategory> _tournamentCategories;
        private List<PatternCategory> _tournamentPatternCategories;

        private bool _isBusy;
        private bool _showNotification;
        private bool _sortitionColumnVisible;
        private bool _noRecordsFound;

        private ObservableCollection<Team> _tournamentTeams;
        private Team _selectedTournamentTeam;

        private ObservableCollection<ExtandedSportsman> _sportsmen;
        private ExtandedSportsman _selectedSportsman;

        private bool _isCategory;
        private bool _isCategoryVisible;
        private bool _isTeam;

        private ObservableCollection<FormatItem> _formatSource;
        private FormatItem _selectedFormatSource;

        private ObservableCollection<TeamItem> _teamSource;
        private TeamItem _selectedTeamSource;

        private ObservableCollection<AgeItem> _ageSource;
        private AgeItem _selectedAge;

        private ObservableCollection<WeightItem> _weightSource;
        private WeightItem _selectedWeight;

        /// <summary>
        /// True while the tournament's edit permission date has not passed; it gates the edit and
        /// batch commands.
        /// </summary>
        private bool _allow;
        private bool _isNotOnlyOneFormatSelected;
        /// <summary>
        /// Column currently sorted and its direction; a repeated request for the same column flips
        /// the direction.
        /// </summary>
        private string _currentSortProperty;
        private ListSortDirection _currentSortDirection;
        #endregion

        #region Properties



        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool ShowNotification
        {
            get { return _showNotification; }
            set
            {
                _showNotification = value;
                RaisePropertyChanged(() => ShowNotification);
            }
        }

        public bool SortitionColumnVisible
        {
            get { return _sortitionColumnVisible; }
            set
            {
                _sortitionColumnVisible = value;
                RaisePropertyChanged(() => SortitionColumnVisible);
            }
        }

        public bool NoRecordsFound
        {
            get { return _noRecordsFound; }
            set
            {
                _noRecordsFound = value;
                RaisePropertyChanged(() => NoRecordsFound);
            }
        }

        public ObservableCollection<Team> TournamentTeams
        {
            get { return _tournamentTeams; }
            set
            {
                _tournamentTeams = value;
                RaisePropertyChanged(() => TournamentTeams);
            }
        }

        public Team SelectedTournamentTeam
        {
            get { return _selectedTournamentTeam; }
            set
            {
                _selectedTournamentTeam = value;
                RaisePropertyChanged(() => SelectedTournamentTeam);
            }
        }

        public ObservableCollection<ExtandedSportsman> Sportsmen
        {
            get { return _sportsmen; }
            set
            {
                _sportsmen = value;
                RaisePropertyChanged(() => Sportsmen);

                // Each new list starts with its first row selected, or with null when it is empty.
                // A null list keeps the previous selection but still counts as no records.
                if (_sportsmen != null)
                    SelectedSportsman = _sportsmen.FirstOrDefault();

                NoRecordsFound = _sportsmen == null || _sportsmen.Count == 0;
            }
        }

        public ExtandedSportsman SelectedSportsman
        {
            get { return _selectedSportsman; }
            set
            {
                _selectedSportsman = value;
                RaisePropertyChanged(() => SelectedSportsman);
            }
        }

        public bool IsCategory
        {
            get { return _isCategory; }
            set
            {
                _isCategory = value;
                RaisePropertyChanged(() => IsCategory);

                // Only entering category mode rebuilds the age list, which in turn rebuilds the
                // weight list and re-filters; leaving category mode keeps the old lists.
                if (_isCategory)
                    PopulateAgeSource();
            }
        }

        public bool IsCategoryVisible
        {
            get { return _isCategoryVisible; }
            set
            {
                _isCategoryVisible = value;
                RaisePropertyChanged(() => IsCategoryVisible);
            }
        }

        public bool IsTeam
        {
            get { return _isTeam; }
            set
            {
                _isTeam = value;
                RaisePropertyChanged(() => IsTeam);

                // Team mode always rebuilds the team list, and resetting the team selection
                // re-filters. The category filters stay visible in team mode only when fights are
                // the tournament's one format, and any later assignment to IsCategoryVisible
                // overrides this.
                if (value)
                {
                    PopulateTeamSource();

                    if (!IsNotOnlyOneFormatSelected && _tournament.IsFightFormatSelected)
                        IsCategoryVisible = true;
                }
                else
                {
                    IsCategoryVisible = true;
                }
            }
        }

        public ObservableCollection<FormatItem> FormatSource
        {
            get { return _formatSource; }
            set
            {
                _formatSource = value;
                RaisePropertyChanged(() => FormatSource);
            }
        }

        public FormatItem SelectedFormatSource
        {
            get { return _selectedFormatSource; }
            set
            {
                _selectedFormatSource = value;
                RaisePropertyChanged(() => SelectedFormatSource);

                // && binds tighter than ||, so each half checks value for null on its own. Both
                // the None (all) and Pattern formats switch the screen to team filtering, and any other
                // format or null switches it to age and weight categories.
                if (value != null && value.Format == FormatAssessment.None || (value != null && value.Format == FormatAssessment.PatternIndividual))
                {
                    IsCategory = false;
                    IsTeam = true;
                    IsCategoryVisible = false;
                }
                else
                {
                    IsCategory = true;
                    IsTeam = false;
                    IsCategoryVisible = true;
                }

                // This runs after the mode switch, so a format change filters twice: once from the
                // rebuilt team or weight selection and once here, each on its own background
                // worker.
                FilterSportsmen();
            }
        }

        public ObservableCollection<TeamItem> TeamSource
        {
            get { return _teamSource; }
            set
            {
                _teamSource = value;
                RaisePropertyChanged(() => TeamSource);
            }
        }

        public TeamItem SelectedTeamSource
        {
            get { return _selectedTeamSource; }
            set
            {
                _selectedTeamSource = value;
                RaisePropertyChanged(() => SelectedTeamSource);

                // Re-filters on every team choice, including the reset to the first item done by
                // PopulateTeamSource.
                FilterSportsmen();
            }
        }

        public ObservableCollection<AgeItem> AgeSource
        {
            get { return _ageSource; }
            set
            {
                _ageSource = value;
                RaisePropertyChanged(() => AgeSource);
            }
        }

        public AgeItem SelectedAge
        {
            get { return _selectedAge; }
            set
            {
                _selectedAge = value;
                RaisePropertyChanged(() => SelectedAge);

                // A non-null age rebuilds the weight list, and resetting the weight selection is
                // what re-filters. Setting the age to null re-filters nothing.
                if (_selectedAge != null)
                    PopulateWeightSource(_selectedAge);
            }
        }

        public ObservableCollection<WeightItem> WeightSource
        {
            get { return _weightSource; }
            set
            {
                _weightSource = value;
                RaisePropertyChanged(() => WeightSource);
            }
        }

        public WeightItem SelectedWeight
        {
            get { return _selectedWeight; }
            set
            {
                _selectedWeight = value;
                RaisePropertyChanged(() => SelectedWeight);

                // In category mode this is the last link of the age chain, so it is the only
                // selection there that triggers the filter.
                FilterSportsmen();
            }
        }

        public bool CanEditSportsman
        {
            // True only during Stage1 with a row selected. It reads _tournament, so it needs
            // ReloadViewModel first. The edit command checks Allow instead of this property.
            get { return _tournament.State == TournamentState.Stage1 && SelectedSportsman != null; }
        }

        public bool Allow
        {
            get { return _allow; }
            set
            {
                _allow = value;
                RaisePropertyChanged(() => Allow);
            }
        }

        public bool IsNotOnlyOneFormatSelected
        {
            get { return _isNotOnlyOneFormatSelected; }
            set
            {
                _isNotOnlyOneFormatSelected = value;
                RaisePropertyChanged(() => IsNotOnlyOneFormatSelected);
            }
        }

        #endregion

        #region Commands

        public RelayCommand ReloadCommand { get; private set; }
        public RelayCommand EditSportsmanCommand { get; private set; }

        public RelayCommand<string> SearchCommand { get; set; }
        public RelayCommand BatchConfirmCommand { get; private set; }
        public RelayCommand BatchCancelCommand { get; private set; }
        public RelayCommand TournamentStatisticsCommand { get; private set; }
        public RelayCommand<string> SortCommand { get; private set; }



        #endregion

        private List<FormatAssessment> _localFormatSource = new List<FormatAssessment>();
        /// <summary>
        /// Teams from the last successful load, with coaches and sportsmen nested. Search,
        /// filtering, the team list and the edit form all rebuild from it. It starts empty, so
        /// anything that reads it before the first load completes sees no teams.
        /// </summary>
        private List<Team> _localTeamSource = new List<Team>();

        public FinalWeightingViewModel()
        {
            ReloadCommand = new RelayCommand(ReloadCommandExecute, () => true);
            SearchCommand = new RelayCommand<String>(OnSearch);
            // Edit needs a selected row and Allow; the batch commands need only Allow.
            EditSportsmanCommand = new RelayCommand(EditSportsmanCommandExecute, () => SelectedSportsman != null && Allow);
            BatchConfirmCommand = new RelayCommand(BatchConfirmCommandExecute, () => Allow);
            BatchCancelCommand = new RelayCommand(BatchCancelCommandExecute, () => Allow);
            TournamentStatisticsCommand = new RelayCommand(TournamentStatisticsCommandExecute, () => true);
            SortCommand = new RelayCommand<string>(SortData, true);
        }

        #region Methods

        /// <summary>
        /// Repeating the same column toggles between ascending and descending, and a new column
        /// starts ascending. Example: requests for Age, Age, Weight give Age ascending, then Age
        /// descending, then Weight ascending.
        /// </summary>
        private void SortData(string propertyName)
        {
            if (_currentSortProperty == propertyName)
            {
                _currentSortDirection = _currentSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                _currentSortProperty = propertyName;
                _currentSortDirection = ListSortDirection.Ascending;
            }

            // Sorting goes through the default collection view of the current Sportsmen instance,
            // and that view keeps a single sort description. Replacing Sportsmen yields a new view
            // that starts unsorted, while the stored column and direction remain.
            var view = CollectionViewSource.GetDefaultView(Sportsmen);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(propertyName, _currentSortDirection));
            view.Refresh();
        }

        /// <summary>
        /// Reloads the teams with the current filters applied. The manual sortition flag is read
        /// from the tournament object already held, which is not fetched again here.
        /// </summary>
        private void ReloadCommandExecute()
        {
            LoadSportsmen(true);
            SortitionColumnVisible = _tournament.UseManualSortition;
        }

        private void TournamentStatisticsCommandExecute()
        {
            // Opens the statistics dialog modally, passing only the tournament id and name.
            var window = new TournamentStatisticsForm { Owner = Application.Current.MainWindow };
            window.DataContext = new TournamentStatisticsFormViewModel()
            {
                TournamentId = _tournament.Id,
                TournamentName = _tournament.Name
            };
            window.ShowDialog();
        }

        /// <summary>
        /// Acts on the Sportsmen currently listed, so the active filter defines the batch. After a
        /// confirmed dialog it saves through TournamentService with the selected format and true,
        /// shows an error if the call reports failure, and reloads in either case.
        /// </summary>
        public void BatchConfirmCommandExecute()
        {
            var window = new Confirmation { Owner = Application.Current.MainWindow };
            window.DataContext = new ConfirmationViewModel
            {
                Question = $"Вы собираетесь допустить до поединков спортсменов, удовлетворяющих условию фильтрации ",
                ExtraInfo = "Спортсмены будут автоматически распределены по своим весовым категориям"
            };

            var result = window.ShowDialog();

            // ShowDialog returns null or false on cancel; only an explicit true proceeds.
            if (result.HasValue && result.Value)
            {
                if (!TournamentService.BatchUpdateSportsmenConfirmation(_tournament.Id, Sportsmen.Select(s => s.Id).ToList(), App.SportSettings, SelectedFormatSource.Format, true))
                    ModernDialog.ShowMessage("Что-то пошло не так! Информация не сохранена!", "ОШИБКА", MessageBoxButton.OK);
                ReloadCommandExecute();
            }
        }

        /// <summary>
        /// Same flow as BatchConfirmCommandExecute, but it passes false, which withdraws admission
        /// for the listed sportsmen.
        /// </summary>
        public void BatchCancelCommandExecute()
        {
            var window = new Confirmation { Owner = Application.Current.MainWindow };
            window.DataContext = new ConfirmationViewModel
            {
                Question = "Вы собираетесь отозвать допуск у спортсменов, удовлетворяющих условию фильтрации",
                ExtraInfo = "Данная операция приведет к сбросу турнирных категорий, в которые были распределены выбранные спорстмены!"
            };

            var result = window.ShowDialog();

            if (result.HasValue && result.Value)
            {
                if (!TournamentService.BatchUpdateSportsmenConfirmation(_tournament.Id, Sportsmen.Select(s => s.Id).ToList(), App.SportSettings, SelectedFormatSource.Format, false))
                    ModernDialog.ShowMessage("Что-то пошло не так! Информация не сохранена!", "ОШИБКА", MessageBoxButton.OK);
                ReloadCommandExecute();
            }
        }

        public void EditSportsmanCommandExecute()
        {
            // Collects the team members of every team whose members carry the selected sportsman's
            // TeamId; these are the coaches offered in the form.
            var coaches = _localTeamSource.SelectMany(t => t.TeamMembers.Where(m => m.TeamId == SelectedSportsman.TeamId));

            // The form's flags come from the sportsman's format assessments. A missing Combat or
            // PatternIndividual entry counts as inactive and unconfirmed.
            var form = new NewSportsmanForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new SportsmanFormViewModel
                {
                    Extended = true,
                    TournamentDate = _tournamentDate,
                    YearBasedAge = _tournament.YearBasedAge,
                    Categories = _tournamentCategories,
                    PatternCategories = _tournamentPatternCategories,
                    Coaches = coaches.ToList(),
                    Sportsman = SelectedSportsman.Clone() as Sportsman,
                    IsPattern = SelectedSportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual)?.IsActive ?? false,
                    IsCombat = SelectedSportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat)?.IsActive ?? false,
                    PatternConfirmed = SelectedSportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual)?.Confirmed ?? false,
                    CombatConfirmed = SelectedSportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat)?.Confirmed ?? false
                }
            };

            var result = form.ShowDialog();

            if (result.HasValue && result.Value)
            {
                var vm = (SportsmanFormViewModel)form.DataContext;
                var sportsman = vm.Sportsman;

                // The index is taken before any change, so the edited row replaces the old one at
                // the same position.
                var index = Sportsmen.IndexOf(SelectedSportsman);

                var list = Sportsmen.ToList();

                // Rebuilds the row the way PopulatedExtendedInfo does. Here, though, the category
                // name comes straight from the edited sportsman, and the confirmed flags come from
                // the first assessment of each format, whether it is active or not.
                var extended = SportsmanConverter.ToExtandedClient(sportsman);

                var coach = coaches.FirstOrDefault(c => c.Id == sportsman.CoachId);
                var team = _localTeamSource.FirstOrDefault(s => s.Id == coach.TeamId);

                extended.CoachName = coach?.ShortName;
                extended.TeamName = team?.ShortName;
                extended.TeamCity = team?.City;
                extended.Age = GlobalHelper.CalculateAge(extended.DateOfBirth, _tournament.StartDate, _tournament.YearBasedAge);
                extended.TeamId = team.Id;
                extended.CategoryId = sportsman.TournamentCategoryId ?? Guid.Empty;
                extended.CategoryName = sportsman.TournamentCategory;
                extended.PatternCategoryName = string.IsNullOrEmpty(sportsman.TournamentPatternCategory) ? "не определено" : sportsman.TournamentPatternCategory;

                extended.InFights = sportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.IsActive) != null;
                extended.InPatterns = sportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual && a.IsActive) != null;

                extended.InFightsConfirmed = sportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat)?.Confirmed ?? false;
                extended.InPatternsConfirmed = sportsman.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual)?.Confirmed ?? false;

                list.RemoveAt(index);
                list.Insert(index, extended);
                // Assigning a new collection makes the setter select the first row and update
                // NoRecordsFound, so the edited row is selected again right after.
                Sportsmen = new ObservableCollection<ExtandedSportsman>(list);

                SelectedSportsman = extended;
            }
        }

        /// <summary>
        /// Requires TournamentDate and TournamentId in Application.Current.Properties. The unboxing
        /// casts throw if either key is missing or holds another type.
        /// </summary>
        public void ReloadViewModel()
        {
            _tournamentDate = (DateTime)Application.Current.Properties["TournamentDate"];

            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            _tournament = TournamentService.GetTournamentWithCategories(tournamentId);
            // Edits stay allowed through the whole permission day. Example: a permission date of
            // today gives true, and one of yesterday gives false.
            Allow = _tournament.GetEditPermissionDate().Date >= DateTime.Now.Date;

            SortitionColumnVisible = _tournament.UseManualSortition;

            _tournamentCategories = _tournament.TournamentCategorys;
            _tournamentPatternCategories = _tournament.PatternCategories;

            // A notice is shown once the tournament has moved past Stage1.
            ShowNotification = _tournament.State > TournamentState.Stage1;

            // IsNotOnlyOneFormatSelected must be known before PopulateFormatSource, which decides
            // both the format choices and the starting mode from it. Example: with fights and
            // patterns selected the count is 2, so the flag is true.
            bool[] selectedFormats =
            {
                _tournament.IsFightFormatSelected,
                _tournament.IsPatternFormatSelected,
                _tournament.IsPowerBreakingFormatSelected,
                _tournament.IsSpecialTechniqueFormatSelected
            };

            IsNotOnlyOneFormatSelected = selectedFormats.Count(x => x) > 1;

            // The categories are stored above before this call because entering category mode
            // builds the age list from them.
            PopulateFormatSource();

            // Loads unfiltered; the filters built just above have already been reset to their
            // first, catch-all entries.
            LoadSportsmen(false);
            SortitionColumnVisible = _tournament.UseManualSortition;
        }

        /// <summary>
        /// Search ignores the format, team and category filters. It scans every loaded sportsman
        /// whose last name contains the text, compared in lower case, and orders results by age,
        /// weight and name like the other lists.
        /// </summary>
        private void OnSearch(String searchString)
        {
            var source = PopulatedExtendedInfo(_localTeamSource).Where(c => c.LastName.ToLower().Contains(searchString?.ToLower()));

            Sportsmen = new ObservableCollection<ExtandedSportsman>(source.OrderBy(r => r.Age).ThenBy(r => r.CurrentWeight).ThenBy(r => r.FullName));
        }

        /// <summary>
        /// With filtered false every sportsman is shown; with filtered true FilterSource applies
        /// the current selections. Teams are fetched on a BackgroundWorker, whose completion
        /// handler runs on the starting UI thread, so it may set bound properties.
        /// </summary>
        private void LoadSportsmen(bool filtered = false)
        {
            var id = (Guid)Application.Current.Properties["TournamentId"];

            SelectedTournamentTeam = null;

            IsBusy = true;

            var worker = new BackgroundWorker();

            TournamentTeams = null;
            NoRecordsFound = false;

            worker.DoWork += ((o, ea) =>
            {
                try
                {
                    // A failure is stored as the result instead of being thrown, so the completion
                    // handler receives something that is not a team list.
                    ea.Result = TeamService.GetTournamentTeams(id);
                }
                catch (Exception e)
                {
                    ea.Result = e;
                }
            });

            worker.RunWorkerCompleted += ((o, ea) =>
            {
                // An exception result fails this cast. The previous rows and team cache then stay
                // in place, and only IsBusy is cleared.
                var result = ea.Result as IEnumerable<Team>;

                if (result != null)
                {
                    _localTeamSource = result.ToList();
                    // The team list was built from the cache before it was loaded, so the first
                    // load rebuilds it (a reload keeps the chosen team).
                    if (!filtered && IsTeam)
                        PopulateTeamSource();

                    var source = PopulatedExtendedInfo(result);

                    if (filtered)
                    {
                        var tmpList = source.ToList();
                        var items = FilterSource(source, tmpList);

                        if (items != null)
                        {
                            Sportsmen = new ObservableCollection<ExtandedSportsman>(items.OrderBy(r => r.Age).ThenBy(r => r.CurrentWeight).ThenBy(r => r.FullName));
                        }
                    }
                    else
                    {
                        Sportsmen = new ObservableCollection<ExtandedSportsman>(source.OrderBy(r => r.Age).ThenBy(r => r.CurrentWeight).ThenBy(r => r.FullName));
                    }

                    SelectedSportsman = Sportsmen.FirstOrDefault();

                    NoRecordsFound = Sportsmen.Count == 0;
                }

                IsBusy = false;
                worker.Dispose();
            });

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Flattens teams into rows. Every team member is treated as a coach, and every sportsman
        /// under a coach becomes one row, with the coach found by CoachId and the team by that
        /// coach's TeamId.
        /// </summary>
        private IEnumerable<ExtandedSportsman> PopulatedExtendedInfo(IEnumerable<Team> list)
        {
            var coaches = list.SelectMany(t => t.TeamMembers).ToList();
            var sportsmen = list.SelectMany(t => t.TeamMembers.SelectMany(c => c.Sportsmen)).ToList();

            var result = new List<ExtandedSportsman>();

            foreach (var s in sportsmen)
            {
                var extended = SportsmanConverter.ToExtandedClient(s);

                var coach = coaches.FirstOrDefault(c => c.Id == extended.CoachId);
                var team = list.FirstOrDefault(t => t.Id == coach.TeamId);

                extended.CoachName = coach?.ShortName;
                extended.TeamName = team?.ShortName;
                extended.TeamCity = team?.City;
                // Age is computed against the tournament start date using the tournament's
                // YearBasedAge flag.
                extended.Age = GlobalHelper.CalculateAge(extended.DateOfBirth, _tournament.StartDate, _tournament.YearBasedAge);
                extended.TeamId = team.Id;

                // A format counts as entered only when it has an active assessment. It counts as
                // confirmed when any assessment of that format is marked Confirmed, active or not.
                extended.InFights = s.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.IsActive) != null;
                extended.InPatterns = s.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual && a.IsActive) != null;

                extended.InFightsConfirmed = s.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.Confirmed) != null;
                extended.InPatternsConfirmed = s.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual && a.Confirmed) != null;

                // A category id not found in the tournament's lists gets a fixed placeholder name
                // instead of a composite one.
                var cat = _tournamentCategories.FirstOrDefault(c => c.Id == extended.TournamentCategoryId);

                if (cat == null)
                    extended.CategoryName = "не определено";
                else
                    extended.CategoryName = GlobalHelper.CompositeCategoryName(cat, false, true, _tournament.YearBasedAge, _tournament.StartDate.Year);

                PatternCategory patternCategory =
                    _tournamentPatternCategories.FirstOrDefault(c => c.Id == extended.TournamentPatternCategoryId);

                if (patternCategory == null)
                    extended.PatternCategoryName = "не определено";
                else
                    extended.PatternCategoryName = GlobalHelper.CompositePatternCategoryName(patternCategory, _tournament.YearBasedAge, _tournament.StartDate.Year, true);

                result.Add(extended);
            }

            return result;
        }

        /// <summary>
        /// Rows are rebuilt from _localTeamSource on the calling thread. Only FilterSource runs on
        /// the worker, and it reads the selections as they stand when it runs.
        /// </summary>
        private void FilterSportsmen()
        {
            IEnumerable<ExtandedSportsman> source = PopulatedExtendedInfo(_localTeamSource);

            IsBusy = true;

            var worker = new BackgroundWorker();

            NoRecordsFound = false;

            var tmpSource = source.ToList();

            worker.DoWork += ((o, ea) =>
            {
                tmpSource = FilterSource(source, tmpSource);
                ea.Result = tmpSource;
            });

            worker.RunWorkerCompleted += ((o, ea) =>
            {
                var result = ea.Result as IEnumerable<ExtandedSportsman>;

                if (result != null)
                    Sportsmen = new ObservableCollection<ExtandedSportsman>(result.OrderBy(r => r.Age).ThenBy(r => r.CurrentWeight).ThenBy(r => r.FullName));

                IsBusy = false;
                worker.Dispose();
            });

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Applies the format filter first, then either the category or the team filter depending
        /// on IsCategory. A format outside the three handled cases leaves tmpSource as passed in,
        /// and with no format selected every row passes the first stage.
        /// </summary>
        private List<ExtandedSportsman> FilterSource(IEnumerable<ExtandedSportsman> source, List<ExtandedSportsman> tmpSource)
        {
            if (SelectedFormatSource != null)
            {
                switch (SelectedFormatSource.Format)
                {
                    case FormatAssessment.Combat:
                        tmpSource = source.Where(s => s.InFights).ToList();
                        break;

                    case FormatAssessment.PatternIndividual:
                        tmpSource = source.Where(s => s.InPatterns).ToList();
                        break;

                    case FormatAssessment.None:
                        tmpSource = source.ToList();
                        break;
                }
            }
            else
                tmpSource = source.ToList();

            // Category mode filters only when both an age and a weight are chosen. A catch-all age
            // applies no age or weight filter, whatever weight is selected.
            if (IsCategory)
            {
                if (SelectedAge != null && SelectedWeight != null)
                {
                    // Names are compared after lowercasing, so the catch-all entry matches in any
                    // case. A sportsman's gender passes when it is Mixed or equals the age item's
                    // gender, and both age bounds are inclusive.
                    if (!SelectedAge.DisplayName.ToLower().Equals("все") && SelectedWeight.DisplayName.ToLower().Equals("все"))
                        tmpSource = tmpSource.Where(s => (s.Gender == Gender.Mixed || s.Gender == SelectedAge.Gender) && SelectedAge.From <= s.Age && SelectedAge.To >= s.Age).ToList();
                    else if (!SelectedAge.DisplayName.ToLower().Equals("все") && !SelectedWeight.DisplayName.ToLower().Equals("все"))
                        tmpSource = tmpSource.Where(s => (s.Gender == Gender.Mixed || s.Gender == SelectedAge.Gender) && SelectedAge.From <= s.Age && SelectedAge.To >= s.Age && SelectedWeight.From < s.CurrentWeight && SelectedWeight.To >= s.CurrentWeight).ToList();
                }
            }
            else
            {
                // The catch-all team returns every row that passed the format filter. Any other
                // team keeps only rows with its TeamId, and with no team selected all rows are
                // kept.
                if (SelectedTeamSource != null && SelectedTeamSource.DisplayName.ToLower().Equals("все"))
                    return tmpSource;
                if (SelectedTeamSource != null) tmpSource = tmpSource.Where(s => s.TeamId == SelectedTeamSource.TeamId).ToList();
            }

            return tmpSource;
        }

        /// <summary>
        /// Categories are ordered by minimum age, minimum weight and gender. One is skipped when an
        /// item with the same name, age range and age category is already present and either the
        /// category is Mixed or the genders match, so one entry stands for all weight classes of an
        /// age group.
        /// </summary>
        private void PopulateAgeSource()
        {
            var sourceList = new List<AgeItem>();

            foreach (var cat in _tournamentCategories.OrderBy(c => c.MinAge).ThenBy(c => c.MinWeight).ThenBy(c => c.Gender))
            {
                if (sourceList.Any(c => (cat.Gender == Gender.Mixed || c.Gender == cat.Gender) && c.Name == cat.Name && c.From == cat.MinAge && c.To == cat.MaxAge && c.CategoryAge == cat.AgeCategory))
                    continue;

                sourceList.Add(new AgeItem
                {
                    Name = cat.Name,
                    Gender = cat.Gender,
                    CategoryAge = cat.AgeCategory,
                    From = cat.MinAge,
                    To = cat.MaxAge,
                    Year = _tournament.StartDate.Year,
                    YearBased = _tournament.YearBasedAge
                });
            }

            // The catch-all age at index 0 spans 0 to the helper's maximum age with Mixed gender.
            // It becomes the initial selection, which builds the weight list and triggers a
            // filter.
            sourceList.Insert(0, new AgeItem
            {
                From = 0,
                To = GlobalHelper.MaxAgeValue,
                Gender = Gender.Mixed,
                Name = "ВСЕ"
            });

            AgeSource = new ObservableCollection<AgeItem>(sourceList);
            SelectedAge = AgeSource.FirstOrDefault();
        }

        /// <summary>
        /// Lists the weight ranges of categories that match the age item's name, age range and
        /// gender (or are Mixed), ordered by upper bound. A catch-all range from 0 to the helper's
        /// maximum weight goes first, and selecting it re-filters.
        /// </summary>
        private void PopulateWeightSource(AgeItem selectedAge)
        {
            var sourceList = _tournamentCategories?.Where(c => c.Name == selectedAge.Name && (c.Gender == Gender.Mixed || c.Gender == selectedAge.Gender) && c.MinAge == selectedAge.From && c.MaxAge == selectedAge.To).Select(c => new WeightItem { From = c.MinWeight, To = c.MaxWeight }).Distinct().OrderBy(c => c.To).ToList();

            sourceList.Insert(0, new WeightItem
            {
                From = 0,
                To = GlobalHelper.MaxWeightValue
            });

            WeightSource = new ObservableCollection<WeightItem>(sourceList);
            SelectedWeight = WeightSource.FirstOrDefault();
        }

        /// <summary>
        /// Builds one item per loaded team, ordered by short name, with a catch-all item whose
        /// TeamId is Guid.Empty placed first; selecting it re-filters.
        /// </summary>
        private void PopulateTeamSource()
        {
            var sourceList = new List<TeamItem>();

            // Before the first load completes, only the catch-all team is offered; that load
            // calls this again.
            if (_localTeamSource != null)
                sourceList = _localTeamSource.Select(c => new TeamItem { TeamId = c.Id, TeamName = c.ShortName }).Distinct().OrderBy(t => t.TeamName).ToList();

            sourceList.Insert(0, new TeamItem
            {
                TeamId = Guid.Empty,
                TeamName = "ВСЕ"
            });

            TeamSource = new ObservableCollection<TeamItem>(sourceList);
            SelectedTeamSource = TeamSource.FirstOrDefault();
        }

        /// <summary>
        /// The catch-all format always comes first. The fights and patterns choices appear only
        /// when the tournament has more than one format selected.
        /// </summary>
        private void PopulateFormatSource()
        {
            var sourceList = new List<FormatItem>();

            sourceList.Add(new FormatItem
            {
                Id = Guid.Empty,
                Format = FormatAssessment.None,
                Name = "ВСЕ"
            });

            if (IsNotOnlyOneFormatSelected)
            {
                sourceList.Add(new FormatItem
                {
                    Id = Guid.NewGuid(),
                    Format = FormatAssessment.Combat,
                    Name = "П"
                });

                sourceList.Add(new FormatItem
                {
                    Id = Guid.NewGuid(),
                    Format = FormatAssessment.PatternIndividual,
                    Name = "ФК"
                });
            }

            FormatSource = new ObservableCollection<FormatItem>(sourceList);
            // Selecting the first item already switches to team mode through the setter and
            // filters. The block below then sets the final mode.
            SelectedFormatSource = FormatSource.FirstOrDefault();

            // Example: with fights as the only format, the setter's team mode is replaced by
            // category mode. IsCategory true builds the age list, and IsTeam false leaves the
            // category filters visible. With patterns only, the screen stays in team mode; with
            // several formats it stays in team mode with the category filters hidden.
            if (IsNotOnlyOneFormatSelected)
            {
                IsCategory = false;
                IsTeam = true;
                IsCategoryVisible = false;
            }
            else
            {
                if (_tournament.IsPatternFormatSelected)
                {
                    IsCategory = false;
                    IsTeam = true;
                }
                else
                {
                    IsCategory = true;
                    IsTeam = false;
                }
            }
        }

        #endregion
    }

}
