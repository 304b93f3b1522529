/*
 * Drives the screen that runs pattern categories one competition area at a time. GetTournament
 * copies the tournament's settings into bindable properties, then LoadTournamentCategories fetches
 * the active pattern categories on a BackgroundWorker. When that finishes, it sorts them, marks
 * readiness, numbers fights from the shared App.TournamentAreaRounds, saves each category and
 * picks one to select. Selecting a category prepares it as brackets or as table rounds, depending
 * on the pattern settings. Modal dialogs edit one pair, move categories between areas or print
 * reports. The next-stage command advances the tournament once every active category is ready.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class PatternExecutionViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// Loaded by GetTournament from the id in Application.Current.Properties. Nearly every
        /// method reads its settings, so it must be set before categories are loaded or selected.
        /// </summary>
        private Tournament _tournament;
        private ObservableCollection<PatternCategory> _categories;
        /// <summary>
        /// The current area's categories in display order, copied into Categories each time a load
        /// completes.
        /// </summary>
        private List<PatternCategory> _allCategories;
        private PatternCategory _selectedCategory;
        private bool _isBusy;
        private bool _isBracketsExecutionType;
        private bool _noRecordsFound;

        private string _leftColor;
        private string _rightColor;
        private List<int> _areas;
        private int _area;

        private int? _tabIndex;

        private bool _useContiniousNumbering;
        private bool _useAreaLetter;

        private bool _yearBasedAge;
        private int _tournamentYear;

        /// <summary>
        /// Replaced with an empty dictionary by ReloadViewModel; nothing else in this class writes
        /// it.
        /// </summary>
        private Dictionary<int, bool> _nodesOrderByArea;

        public event EventHandler ScrollToHighlightedRequested;

        public ObservableCollection<PatternCategory> Categories
        {
            get { return _categories; }
            set
            {
                _categories = value;
                RaisePropertyChanged(() => Categories);

                // A null or empty collection sets NoRecordsFound. LoadTournamentCategories clears
                // the flag right after nulling Categories, so the message appears only once a
                // completed load finds nothing.
                NoRecordsFound = _categories == null || !_categories.Any();
            }
        }

        public PatternCategory SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                _selectedCategory = value;
                // Area follows the chosen category, and it is the value the print-this-area
                // command and the distribute dialog use as the area on screen. Clearing the
                // selection leaves Area unchanged.
                if (_selectedCategory != null)
                {
                    Area = _selectedCategory.Area;
                }
                // Preparation runs only when pattern settings exist, meaning their Id is not
                // Guid.Empty. It also runs when the value is null, but both helpers return at once
                // for a null category.
                if (_tournament.PatternSettings.Id != Guid.Empty)
                {
                    if (IsBracketsExecutionType)
                    {
                        // UseExtraRound picks one third place, which IsReady treats as needing an
                        // extra round once there are more than three athletes; otherwise two third
                        // places are used, which need only the main winner.
                        SortSportsmenList(_selectedCategory, _tournament.PatternSettings.DefaultBracketGenerationType, _tournament.PatternSettings.UseExtraRound ? ExecutionSchema.SingleEliminationOneThirdPlace : ExecutionSchema.SingleEliminationTwoThirdPlaces);
                    }
                    else
                    {
                        // Table format: each round's athletes are sorted by SortitionNumber and
                        // only the last round is left expanded.
                        PopulatePatternCompetionRounds(_selectedCategory);
                    }
                }
                
                // Raised after preparation, so bindings read the sorted athletes and any newly
                // built brackets.
                RaisePropertyChanged(() => SelectedCategory);

            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsBracketsExecutionType
        {
            get { return _isBracketsExecutionType; }
            set
            {
                _isBracketsExecutionType = value;
                RaisePropertyChanged(() => IsBracketsExecutionType);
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

        public string LeftColor
        {
            get { return _leftColor; }
            set
            {
                _leftColor = value;
                RaisePropertyChanged(() => LeftColor);
            }
        }

        public string RightColor
        {
            get { return _rightColor; }
            set
            {
                _rightColor = value;
                RaisePropertyChanged(() => RightColor);
            }
        }

        public List<int> Areas
        {
            get { return _areas; }
            set
            {
                _areas = value;
                RaisePropertyChanged(() => Areas);
            }
        }

        public int Area
        {
            get { return _area; }
            set
            {
                _area = value;
                RaisePropertyChanged(() => Area);
            }
        }

        public int? TabIndex
        {
            get { return _tabIndex; }
            set
            {
                _tabIndex = value;
                RaisePropertyChanged(() => TabIndex);
            }
        }

        public bool UseContiniousNumbering
        {
            get { return _useContiniousNumbering; }
            set
            {
                _useContiniousNumbering = value;
                RaisePropertyChanged(() => UseContiniousNumbering);
            }
        }

        public bool UseAreaLetter
        {
            get { return _useAreaLetter; }
            set
            {
                _useAreaLetter = value;
                RaisePropertyChanged(() => UseAreaLetter);
            }
        }

        public bool YearBasedAge
        {
            get { return _yearBasedAge; }
            set
            {
                _yearBasedAge = value;
                RaisePropertyChanged(() => YearBasedAge);
            }
        }

        public int TournamentYear
        {
            get { return _tournamentYear; }
            set
            {
                _tournamentYear = value;
                RaisePropertyChanged(() => TournamentYear);
            }
        }

        public Dictionary<int, bool> NodesOrderByArea
        {
            get { return _nodesOrderByArea; }
            set
            {
                _nodesOrderByArea = value;
                RaisePropertyChanged(() => NodesOrderByArea);
            }
        }

        /// <summary>
        /// Always true; this view model never reports itself inactive.
        /// </summary>
        public bool IsActive
        {
            get { return true; }
        }

        public RelayCommand PrintCommand { get; private set; }
        public RelayCommand ConfigCommand { get; private set; }
        public RelayCommand PrintBracketsCommand { get; private set; }
        public RelayCommand PrintThisBracketsCommand { get; private set; }
        public RelayCommand PrintPairsOrderCommand { get; private set; }
        public RelayCommand NextStageCommand { get; private set; }
        public RelayCommand EditCategoryCommand { get; private set; }
        public RelayCommand PrintFightProtocolCommand { get; private set; }
        public RelayCommand PrintSingleFightProtocolCommand { get; private set; }
        public RelayCommand DistributeCategoriesCommand { get; private set; }

        public PatternExecutionViewModel()
        {
            // Must run first, because the settings it copies are read as soon as anything is bound
            // or loaded.
            GetTournament();

            Areas = new List<int>();
            // Areas are fixed at 1 to 5, matching the per-area report templates and the five lists
            // returned by the distribute dialog.
            for (int a = 1; a <= 5; a++)
            {
                Areas.Add(a);
            }

            // NextStageCommand can always execute; readiness is checked inside the handler rather
            // than by disabling the command.
            NextStageCommand = new RelayCommand(NextStageCommandExecute,()=> { return true; }, false);

            PrintBracketsCommand = new RelayCommand(PrintBracketsCommandExecute, true);
            PrintThisBracketsCommand = new RelayCommand(PrintThisBracketsCommandExecute, true);
            PrintPairsOrderCommand = new RelayCommand(PrintPairsOrderCommandExecute, true);
            
            DistributeCategoriesCommand = new RelayCommand(DistributeCategoriesCommandExecute, true);
        }

        /// <summary>
        /// Re-reads the tournament and reloads from area 1, dropping any selection; area 1 is
        /// loaded whatever area was shown before.
        /// </summary>
        public void ReloadViewModel()
        {
            GetTournament();

            NodesOrderByArea = new Dictionary<int, bool>();
            LoadTournamentCategories(1);
        }

        /// <summary>
        /// Same as ReloadViewModel, but for a given area and without resetting NodesOrderByArea.
        /// </summary>
        public void LoadCategoriesForArea(int area)
        {
            GetTournament();
            NoRecordsFound = false;
            LoadTournamentCategories(area);
        }

        /// <summary>
        /// Opens the modal pair form for the selected category and returns true only if the form
        /// closed with a true DialogResult. The form gets the category object, the tournament's
        /// colours and flags, and a separately loaded tournament with pattern settings.
        /// </summary>
        public bool OpenExecutionForm(TournamentPair pair, BracketsInfo info, int tabIndex = 0)
        {
            PatternExecutionForm window = new PatternExecutionForm()
            {
                Owner = Application.Current.MainWindow,
                DataContext = new PatternPairExecutionFormViewModel()
                {
                    Category = SelectedCategory,
                    TerminationReasons = new ObservableCollection<TerminationReason>(_tournament.TerminationReasons),
                    Pair = pair,
                    Info = info,
                    LeftColor = _tournament.LeftColor,
                    RightColor = _tournament.RightColor,
                    TabIndex = tabIndex,
                    BracketGenerationType = _tournament.BracketGenerationType,
                    UseFightResults = _tournament.UseFightResults,
                    YearBasedAge = _tournament.YearBasedAge,
                    TournamentYear = _tournament.StartDate.Year,
                    Tournament = TournamentService.GetTournamentWithPatternSettings(_tournament.Id),
                }
            };
            if (window.ShowDialog() == true)
            {
                var result = (PatternPairExecutionFormViewModel)window.DataContext;
                // Clearing the selection first makes bound views drop and rebind the category, so
                // they show what the form changed. The later assignment also reruns the setter's
                // preparation.
                SelectedCategory = null;
                // Stores the tab the form was opened on in the edited category's BracketsInfo.
                result.Category.BracketsInfo.TabIndex = tabIndex;
                // Looks the category up by Id in the current list, so the selection lands on the
                // instance held in Categories.
                SelectedCategory = Categories.FirstOrDefault(c => c.Id == result.Category.Id);
                // Readiness is recomputed because the form may have recorded a winner.
                SelectedCategory.IsReady = IsReady(SelectedCategory.BracketsInfo);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Precondition: Application.Current.Properties must hold a boxed Guid under TournamentId,
        /// or the cast throws. Each copied setting is raised as a property change for the view.
        /// </summary>
        private void GetTournament()
        {
            Guid tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            _tournament = TournamentService.GetTournamentWithCategories(tournamentId);
            YearBasedAge = _tournament.YearBasedAge;
            TournamentYear = _tournament.StartDate.Year;
            UseAreaLetter = _tournament?.UseAreaLetter ?? false;
            UseContiniousNumbering = _tournament.AllAreasContiniousOrder;
            LeftColor = _tournament.LeftColor;
            RightColor = _tournament.RightColor;
            // This flag chooses between bracket and table-format preparation in the
            // SelectedCategory setter.
            IsBracketsExecutionType = _tournament.PatternSettings.UseBracketsExecutionType;
        }

        /// <summary>
        /// Shows the bracket report for the whole tournament in a modal popup; the popup's view
        /// model gets the tournament id and the template path.
        /// </summary>
        private void PrintBracketsCommandExecute()
        {
            Window report = new ReportPopup();
            report.Owner = Application.Current.MainWindow;
            report.DataContext = new ReportPopupViewModel()
            {
                FormTitle = "ТУРНИРНЫЕ ТАБЛИЦЫ",
                Id = _tournament.Id,
                Path = "Assets\\Templates\\default\\PatternBracketsReportDefinition.xml",
            };
            report.ShowDialog();
        }

        private void PrintThisBracketsCommandExecute()
        {
            string reportPath = string.Empty;

            // Area is the area of the last selected category. Any value other than 1 to 4 falls to
            // the fifth template. For example, Area 3 gives
            // Assets\Templates\default\PatternBracketsThirdRingReportDefinition.xml.
            switch (Area)
            {
                case 1:
                    reportPath = "PatternBracketsFirstRingReportDefinition";
                    break;
                case 2:
                    reportPath = "PatternBracketsSecondRingReportDefinition";
                    break;
                case 3:
                    reportPath = "PatternBracketsThirdRingReportDefinition";
                    break;
                case 4:
                    reportPath = "PatternBracketsForthRingReportDefinition";
                    break;
                default:
                    reportPath = "PatternBracketsFifthRingReportDefinition";
                    break;
            }

            Window report = new ReportPopup();
            report.Owner = Application.Current.MainWindow;
            report.DataContext = new ReportPopupViewModel()
            {
                FormTitle = "ТУРНИРНЫЕ ТАБЛИЦЫ ДЛЯ ФК",
                Id = _tournament.Id,
                Path = $"Assets\\Templates\\default\\{reportPath}.xml",
            };
            report.ShowDialog();
        }

        /// <summary>
        /// Shows the pair-order report for the whole tournament, using the same popup as the
        /// bracket reports.
        /// </summary>
        private void PrintPairsOrderCommandExecute()
        {
            Window report = new ReportPopup();
            report.Owner = Application.Current.MainWindow;
            report.DataContext = new ReportPopupViewModel()
            {
                FormTitle = "ПОРЯДОК ПОЕДИНКОВ",
                Id = _tournament.Id,
                Path = "Assets\\Templates\\default\\PairOrdersReportDefinition.xml",
            };
            report.ShowDialog();
        }

        private void DistributeCategoriesCommandExecute()
        {
            // The dialog receives the live Categories collection, which holds only the area now on
            // screen, so only those categories can be moved.
            PatternCategoriesAreaForm window = new PatternCategoriesAreaForm()
            {
                Owner = Application.Current.MainWindow,
                DataContext = new PatternCategoriesAreaFormViewModel()
                {
                    Categories = Categories,
                    YearBasedAge = _tournament.YearBasedAge,
                    TournamentYear = _tournament.StartDate.Year,
                }
            };
            // On acceptance the dialog returns one list per area. Each list is matched against
            // Categories by Id through a HashSet, and every match is moved to that area.
            if ((bool)window.ShowDialog())
            {
                var result = (PatternCategoriesAreaFormViewModel)window.DataContext;

                var areaIds = new HashSet<Guid>(result.AreaOneCategories.Select(c => c.Id));
                foreach (var cat in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(cat, 1);
                }

                areaIds = new HashSet<Guid>(result.AreaTwoCategories.Select(c => c.Id));
                foreach (var cat in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(cat, 2);
                }

                areaIds = new HashSet<Guid>(result.AreaThreeCategories.Select(c => c.Id));
                foreach (var cat in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(cat, 3);
                }

                areaIds = new HashSet<Guid>(result.AreaForCategories.Select(c => c.Id));
                foreach (var cat in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(cat, 4);
                }

                areaIds = new HashSet<Guid>(result.AreaFiveCategories.Select(c => c.Id));
                foreach (var cat in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(cat, 5);
                }

                // Keeps the selection only if its category is still in the area on screen.
                // Example: viewing area 2 with a selected category moved to 4, its Area is now 4
                // and Area is still 2, so the id is null and the reload selects by the earliest
                // empty node.
                Guid? selectedId = SelectedCategory == null || SelectedCategory.Area != Area ? null : (Guid?)SelectedCategory.Id;
                // Reloads the same area, so moved categories leave the list and fight numbers are
                // recomputed without them.
                LoadTournamentCategories(Area, selectedId);
            }
        }

        /// <summary>
        /// Rounds queued for the old area are dropped so they are not numbered there.
        /// </summary>
        private void MoveCategoryToArea(PatternCategory category, int targetArea)
        {
            // Moving a category to the area it already has does nothing, so its queued rounds and
            // stored area stay unchanged.
            if (category.Area != targetArea)
            {
                // The shared dictionary must already hold a list for the old area, since the
                // indexer is used without a key check.
                App.TournamentAreaRounds[category.Area].RemoveAll(r => r.CategoryId == category.Id);

                // The in-memory Area is updated as well as the stored one, and
                // DistributeCategoriesCommandExecute compares it against Area after the moves.
                category.Area = targetArea;
                TournamentService.UpdateCategoryArea(category.Id, targetArea);
            }
        }

        private void NextStageCommandExecute()
        {
            // Categories are loaded on a worker thread. The completion handler, which raises
            // property changes and navigates, runs back on the thread that started the worker.
            BackgroundWorker worker = new BackgroundWorker();

            IsBusy = true;

            worker.DoWork += delegate (object o, DoWorkEventArgs ea)
            {
                try
                {
                    // Fetches the active pattern categories of every area, not just the one on
                    // screen, so one unfinished area blocks the next stage.
                    ea.Result = TournamentService.GetActiveTournamentPatternCategories(_tournament.Id);
                }
                catch (Exception ex)
                {
                    // A failure is stored as the result. The cast below then yields null, so an
                    // error is treated as not ready and shows the same warning.
                    ea.Result = ex;
                }
            };

            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea)
            {
                var categories = ea.Result as IEnumerable<PatternCategory>;
                bool isReadyForNextStage = false;

                if (categories != null)
                {
                    // All returns true for an empty sequence, so a tournament with no active
                    // pattern categories counts as ready.
                    isReadyForNextStage = categories != null && categories.All(c => IsReady(c.BracketsInfo));
                }

                IsBusy = false;

                if (isReadyForNextStage)
                {
                    // The state is only raised, never lowered, so returning to this step after
                    // Stage3 leaves it as it is.
                    if (_tournament.State < TournamentState.Stage3)
                    {
                        TournamentService.UpdateTournamentState(_tournament, TournamentState.Stage3);
                    }
                    // Navigation needs the application's MainWindow type. Any other main window
                    // skips it, while the state change above still stays.
                    MainWindow parentWindow = Application.Current.MainWindow as MainWindow;
                    if (parentWindow != null)
                    {
                        parentWindow.RestoreStage3Group();
                        parentWindow.RestoreHelpGroup();
                        Uri navUri = new Uri("/Pages/Stage3/TeamsResultReport.xaml", UriKind.Relative);
                        parentWindow.ContentSource = navUri;
                        // A default CancellationToken is passed, so this load cannot be cancelled.
                        parentWindow.ContentLoader.LoadContentAsync(navUri, new System.Threading.CancellationToken());
                    }
                    
                }
                else
                {
                    // The warning tells the user that not every fight is finished and to check the
                    // other areas.
                    FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage("Невозможно перейти к стадии награждения, так как не все поединки завершены. Проверьте другие площадки!", "Переход к стадии награждения", MessageBoxButton.OK);
                }

                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A category is ready when the winners its schema needs are recorded. A PersonId of
        /// Guid.Empty means no winner yet, and a null info is never ready.
        /// </summary>
        public bool IsReady(BracketsInfo info)
        {
            bool isReady = false;
            if (info != null)
            {
                switch (info.ExecutionSchema)
                {
                    case ExecutionSchema.SingleEliminationOneThirdPlace:
                        isReady = info.Main != null && info.Main.PersonId != Guid.Empty;
                        // With three or fewer athletes this schema needs only the main winner. Above
                        // that, there must be exactly one extra round, and it must have a winner.
                        if (info.SportsmenInfo.Count > 3)
                        {
                            // Example: five athletes with a main winner and one extra round whose
                            // Brackets has a winner give true; two extra rounds, or none, give
                            // false.
                            isReady = isReady && info.ExtraRounds != null
                                              && info.ExtraRounds.Count == 1
                                              && info.ExtraRounds[0].Brackets.PersonId != Guid.Empty;
                        }
                        break;
                    case ExecutionSchema.SingleEliminationTwoThirdPlaces:
                        isReady = info.Main != null && info.Main.PersonId != Guid.Empty;
                        break;
                    // Every round-robin pair must have a winner. A RoundRobin with no rounds
                    // counts as ready, because All is true for an empty sequence.
                    case ExecutionSchema.RoundRobin:
                        isReady = info.RoundRobin != null 
                            && info.RoundRobin.Rounds.All(r => r.Pair.PersonId != Guid.Empty);
                        break;
                    // Any other schema needs the main winner and a winner in every extra round; a
                    // null entry makes the result false. ExtraRounds itself must not be null here,
                    // as it is enumerated without a check.
                    default:
                        isReady = info.Main != null && info.Main.PersonId != Guid.Empty;
                        foreach (ExtraRound extraRound in info.ExtraRounds)
                        {
                            isReady = isReady && extraRound != null && extraRound.Brackets.PersonId != Guid.Empty;
                        }
                        break;
                }
            }
            return isReady;
        }

        /// <summary>
        /// Loads one area's categories. The list and selection are cleared at once, and the rest
        /// happens when the worker completes. When categoryId is given that category is reselected;
        /// otherwise the one holding the earliest empty node is chosen.
        /// </summary>
        private void LoadTournamentCategories(int areaNumber, Guid? categoryId = null)
        {
            Categories = null;
            // Clearing the selection also reruns the setter's preparation with null, which does
            // nothing.
            SelectedCategory = null;

            IsBusy = true;
            BackgroundWorker worker = new BackgroundWorker();

            NoRecordsFound = false;
            worker.DoWork += delegate (object o, DoWorkEventArgs ea)
            {
                try
                {
                    // Exceptions are kept as the result, so the completion handler sees no
                    // categories and leaves Categories null.
                    ea.Result = TournamentService.GetActiveTournamentPatternCategories(_tournament.Id).Where(c => c.Area == areaNumber);
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };
            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea)
            {
                var categories = ea.Result as IEnumerable<PatternCategory>;
                if (categories != null)
                {
                    // Display order is gender descending by its numeric value, then MaxAge
                    // ascending, then display name. CollectOrderedAthletes uses the same keys.
                    _allCategories = categories
                        .Where(c => c.Area == areaNumber)
                        .OrderByDescending(r => (int)r.Gender)
                        .ThenBy(r => r.MaxAge)
                        .ThenBy(r => r.DisplayName(_tournament.YearBasedAge, _tournament.StartDate.Year))
                        .ToList();
                    Categories = new ObservableCollection<PatternCategory>(_allCategories);

                    foreach (var category in Categories)
                    {
                        // Readiness is computed for each category exactly as it was fetched,
                        // before numbering or selection changes anything.
                        category.IsReady = IsReady(category.BracketsInfo);
                    }

                    // Fight orders are written into the pairs first, and only then is every
                    // category passed to SaveCategory.
                    RefreshNodeOrders(areaNumber);
                    foreach (PatternCategory category in Categories)
                    {
                        // Each save runs on its own worker, so the saves overlap each other and
                        // the selection that follows.
                        SaveCategory(category);
                    }

                    if (Categories.Count > 0 && !categoryId.HasValue)
                    {
                        // With no requested id, the selection goes to the category holding the
                        // earliest empty node in the area's shared rounds, or to the first
                        // category when none is empty.
                        var roundWithMinEmptyNode = FindRoundWithMinEmptyNode(areaNumber);

                        if (roundWithMinEmptyNode != null)
                        {
                            SelectedCategory = Categories.FirstOrDefault(c => c.Id == roundWithMinEmptyNode.CategoryId);
                        }
                        else
                        {
                            SelectedCategory = Categories.FirstOrDefault();
                        }
                    }
                    else if (categoryId.HasValue)
                    {
                        // A requested id missing from this area leaves the selection null.
                        SelectedCategory = Categories.FirstOrDefault(c => c.Id == categoryId.Value);
                    }

                    if (SelectedCategory != null)
                    {
                        //refreshing binding data
                        var bracket = SelectedCategory.BracketsInfo;
                        SelectedCategory.BracketsInfo = null;
                        SelectedCategory.BracketsInfo = bracket;
                    }

                    // Set only after a successful fetch; a failed one leaves it false and
                    // Categories null.
                    NoRecordsFound = Categories.Count == 0;
                }

                IsBusy = false;
                worker.Dispose();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Saves one category on a worker thread. Each call turns the shared IsBusy on, then off
        /// when it finishes, independently of any other save or load.
        /// </summary>
        private void SaveCategory(PatternCategory selectedCategory)
        {
            IsBusy = true;
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += delegate (object o, DoWorkEventArgs ea)
            {
                try
                {
                    ea.Result = TournamentService.SaveTournamentPatternCategory(selectedCategory, false);
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };
            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs ea)
            {
                IsBusy = false;
                worker.Dispose();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Table-format preparation. It does nothing unless the category has at least one round.
        /// </summary>
        public void PopulatePatternCompetionRounds(PatternCategory category)
        {
            if (category != null && category.TableFormatInfo != null && category.TableFormatInfo.Rounds != null
                   && category.TableFormatInfo.Rounds.Count > 0)
            {
                foreach (var r in category.TableFormatInfo.Rounds)
                {
                    // Replaces each round's athlete list with a copy sorted by SortitionNumber.
                    r.Athletes = r.Athletes.OrderBy(c => c.SortitionNumber).ToList();
                    r.IsCollapsed = true;
                }
                // All rounds are collapsed and then only the last one is reopened, so the latest
                // round is the one shown expanded.
                category.TableFormatInfo.Rounds.Last().IsCollapsed = false;
            }
        }

        /// <summary>
        /// Prepares a bracket category. When brackets already exist, it only re-sorts the athletes
        /// by SortitionNumber and leaves the brackets as they are. Otherwise it draws an order,
        /// numbers it, and builds the brackets with the given generation type and schema.
        /// </summary>
        public void SortSportsmenList(PatternCategory category, BracketGenerationType defaultGenerationType, ExecutionSchema defaultExecutionSchem)
        {
            if (category != null)
            {
                // Either a main bracket or a round-robin means the draw was already made, so it is
                // not redrawn when the category is selected again.
                bool alreadySorted = category.BracketsInfo?.Main != null || category.BracketsInfo?.RoundRobin != null;
                if (category.BracketsInfo != null && category.BracketsInfo.SportsmenInfo != null)
                {
                    List<ShortSportsmanInfo> originalSortedAthletes;
                    if (alreadySorted)
                    {
                        originalSortedAthletes = category.BracketsInfo.SportsmenInfo.OrderBy(c => c.SortitionNumber).ToList();
                        category.BracketsInfo.SportsmenInfo = originalSortedAthletes;
                        return;
                    }
                    else
                    {
                        // A fresh generator is made for each draw, seeded from the current
                        // millisecond.
                        var random = new Random(DateTime.Now.Millisecond);

                        // Falls back to loading the tournament itself when the method is called
                        // before GetTournament has set the field.
                        if (_tournament == null)
                        {
                            Guid tournamentId = (Guid)Application.Current.Properties["TournamentId"];
                            _tournament = TournamentService.GetTournament(tournamentId);
                        }

                        if (_tournament.UseManualSortition)
                        {
                            originalSortedAthletes = category.BracketsInfo.SportsmenInfo.OrderBy(c => c.ManualSortition).ToList();
                        }
                        else
                        {
                            originalSortedAthletes = category.BracketsInfo.SportsmenInfo.OrderBy(c => random.Next()).ToList(); /*перемешивание*/
                        }


                    }

                    // SortitionNumber becomes the 1-based position in the drawn order. Example:
                    // four athletes drawn as C, A, D, B get 1, 2, 3, 4 in that sequence, which the
                    // already-sorted branch restores on later selections.
                    for (int index = 0; index < originalSortedAthletes.Count; index++)
                    {
                        originalSortedAthletes[index].SortitionNumber = index + 1;
                    }
                    
                    category.BracketsInfo.SportsmenInfo = originalSortedAthletes;
                    // Brackets are bound from the numbered list, and the execution order is set
                    // only once the brackets exist.
                    BracketsHelper.BindInitialBrackets(category, defaultGenerationType, defaultExecutionSchem, _tournament.UseManualSortition);
                    BracketsHelper.SetExecutionOrder(category);
                }
            }
        }

        /// <summary>
        /// Numbers every fight of an area in order. Rounds of the shared App.TournamentAreaRounds
        /// list are taken by Depth descending, then CategoryOrder, then CategoryId, and each node's
        /// pair gets the next Order. Rounds whose category is not in Categories are skipped and use
        /// no numbers.
        /// </summary>
        private void RefreshNodeOrders(int area)
        {
            if (App.TournamentAreaRounds.ContainsKey(area))
            {
                int currentOrder = 1;
                // Example: rounds of depth 2 with two nodes, depth 1 with one, depth -50 with one
                // and depth -100 with one get orders 1 and 2, then 3, 4 and 5. The -100 rounds
                // therefore come after all the others.
                foreach (Round round in App.TournamentAreaRounds[area]
                    .OrderByDescending(c => c.Depth)
                    .ThenBy(c => c.CategoryOrder)
                    .ThenBy(c => c.CategoryId)
                    .ToList())
                {
                    PatternCategory category = Categories.FirstOrDefault(c => c.Id == round.CategoryId);
                    if (category != null)
                    {
                        foreach (Node node in round.Nodes)
                        {
                            // Placeholder for a pair that cannot be found; it still receives a
                            // number, so numbering advances for every node.
                            TournamentPair pair = new TournamentPair { Id = Guid.Empty };
                            // Nodes whose name starts with RR are matched by PairId among the
                            // category's round-robin rounds.
                            if (node.Name != null && node.Name.StartsWith("RR"))
                            {
                                pair = category.BracketsInfo.RoundRobin.Rounds.FirstOrDefault(rr => rr.Pair.Id == node.PairId).Pair;
                            }
                            else if (round.Depth == -100 /*final round*/
                                || round.Depth > 0 /*main round*/)
                            {
                                BracketsHelper.FindNodeByPairId(category.BracketsInfo.Main, node.PairId, ref pair);
                            }
                            else if (round.Depth == -50)
                            {
                                // Nodes at depth -50 are searched only in the first extra round.
                                BracketsHelper.FindNodeByPairId(category.BracketsInfo.ExtraRounds[0].Brackets, node.PairId, ref pair);
                            }
                            else if (round.Depth < 0 && round.Depth > -50)
                            {
                                // Depths from -49 to -1 are searched in the first extra round and
                                // then the second, stopping at the first match, so the category
                                // must have two extra rounds.
                                for (int i = 0; i <= 1; i++)
                                {
                                    BracketsHelper.FindNodeByPairId(category.BracketsInfo.ExtraRounds[i].Brackets, node.PairId, ref pair);
                                    if (pair.Id != Guid.Empty)
                                    {
                                        break;
                                    }
                                }
                            }
                            // Order is written on the pair object found in the category's
                            // brackets, and that category is later passed to SaveCategory.
                            pair.Order = currentOrder;
                            currentOrder++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each athlete's person id to a start number that runs across the categories in
        /// display order. Elimination athletes are numbered by bracket leaf, left to right, and
        /// round-robin athletes in Attendies order. Dictionary.Add throws if a person id appears
        /// twice.
        /// </summary>
        private Dictionary<Guid, int> CollectOrderedAthletes()
        {
            int startNumber = 1;
            Dictionary<Guid, int> sortedAthletesIds = new Dictionary<Guid, int>();

            foreach (BracketsInfo info in Categories
                .OrderByDescending(r => (int)r.Gender)
                .ThenBy(r => r.MaxAge)
                .ThenBy(r => r.DisplayName(_tournament.YearBasedAge, _tournament.StartDate.Year))
                .Select(c => c.BracketsInfo))
            {
                if (info.Main != null && info.ExecutionSchema != ExecutionSchema.RoundRobin)
                {
                    FillDictionary(info.Main, ref sortedAthletesIds, ref startNumber);
                }

                if (info.ExecutionSchema == ExecutionSchema.RoundRobin && info.RoundRobin != null)
                {
                    foreach (RoundRobinAttendie attendee in info.RoundRobin.Attendies)
                    {
                        sortedAthletesIds.Add(attendee.TournamentPersonId, startNumber);
                        startNumber++;
                    }
                }
            }

            return sortedAthletesIds;
        }

        /// <summary>
        /// Numbers the leaves of a bracket tree depth first, left subtree before right. Example: a
        /// root whose Left pairs a and b and whose Right is leaf c numbers a as 1, b as 2 and c as
        /// 3; inner nodes get no number.
        /// </summary>
        private void FillDictionary(TournamentPair node, ref Dictionary<Guid, int> athleteNumbers, ref int currentNumber)
        {
            if (node == null)
            {
                return;
            }
            FillDictionary(node.Left, ref athleteNumbers, ref currentNumber);
            FillDictionary(node.Right, ref athleteNumbers, ref currentNumber);
            // A node with no children is an athlete slot; nodes with children are fights and are
            // not numbered.
            if (node.Left == null && node.Right == null)
            {
                athleteNumbers.Add(node.PersonId, currentNumber);
                currentNumber++;
            }
        }

        /// <summary>
        /// Returns the round that holds the empty node with the smallest Order across the area, or
        /// null if none is empty.
        /// </summary>
        private Round FindRoundWithMinEmptyNode(int area)
        {
            Round result = null;
            Node resultNode = null;
            // Precondition: the shared dictionary must hold a list for the area. Rounds with null
            // Nodes are skipped.
            foreach (var round in App.TournamentAreaRounds[area])
            {
                if (round.Nodes != null)
                {
                    foreach (var node in round.Nodes.Where(n => n.IsEmpty))
                    {
                        // The strict less-than keeps the first node found when several share the
                        // lowest Order, so list order breaks ties.
                        if (resultNode == null || node.Order < resultNode.Order)
                        {
                            resultNode = node;
                            result = round;
                        }
                    }
                }
            }
            return result;
        }
    }
}
