/*
 * Drives the screen where athletes in pattern categories are drawn into brackets or round tables,
 * and where the fight order is set for each competition area. ReloadViewModel fills the static
 * tournament first. It then loads categories on a background worker, and selecting a category
 * draws it or sorts its rounds. Swaps, redraws and moves between areas mark an area's fight order
 * as stale in NodesOrderByArea, and any stale area blocks the report commands.
 * SetNodesOrderCommandExecute renumbers fights area by area and hands everything to
 * SaveAllCategory, which saves, clears the stale marks and reloads.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;
using System.Windows.Documents;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using System.Text;

namespace TournamentAssistant.App.ViewModel
{
    public class PatternSortitionViewModel : ViewModelBase, IViewModel, ISaveableModel
    {
        /// <summary>
        /// Static, so every instance of this view model shares it. ReloadViewModel sets it, and
        /// SortSportsmenList only loads it when it is still null. Most members read its
        /// PatternSettings with no null check, so ReloadViewModel has to run before a category is
        /// selected or any command is used.
        /// </summary>
        private static Tournament _tournament;

        private ObservableCollection<PatternCategory> _categories;

        private List<ExecutionSchema> _executionSchemas;

        private PatternCategory _selectedCategory;

        private bool _isBusy;

        private bool _isBracketsExecutionType;

        private bool _noRecordsFound;

        private bool _showNodesOrderNotification;

        private bool _useContiniousNumbering;
        private bool _useAreaLetter;

        private bool _nodeOrderReady;

        /// <summary>
        /// Maps an area number to whether that area's fight order is current. Redraws, swaps and
        /// area moves write false for the areas they touch. LoadTournamentCategories rebuilds the
        /// entries from the categories' Confirmed flags, and a successful SaveAllCategory empties
        /// the map. Any false value turns on ShowNodesOrderNotification.
        /// </summary>
        private Dictionary<int, bool> _nodesOrderByArea;
        
        private bool _yearBasedAge; 
        
        private int _tournamentYear; 
        
        public ObservableCollection<PatternCategory> Categories
        {
            get => _categories;
            set
            {
                _categories = value;
                RaisePropertyChanged(() => Categories);
            }
        }
        public List<ExecutionSchema> ExecutionSchemas
        {
            get => _executionSchemas;
            set
            {
                _executionSchemas = value;
                RaisePropertyChanged(() => ExecutionSchemas);
            }
        }

        public PatternCategory SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            // Changing the selection saves the category being left, then prepares the new one: it
            // is drawn into brackets or its rounds are sorted, depending on the execution type.
            // Nothing is prepared unless the tournament has stored pattern settings (their Id is
            // not Guid.Empty).
            set
            {
                // A save happens only when moving between two different non-null categories.
                // Clearing the selection, as LoadTournamentCategories does, saves nothing.
                if (value != null && _selectedCategory != null && _selectedCategory != value)
                {
                    SaveCategory(_selectedCategory);
                }

                _selectedCategory = value;

                if (_selectedCategory != null)
                {
                    // An area of 0 is replaced with 1, so the category is grouped with area 1 when
                    // fights are ordered and stale areas are tracked.
                    if (_selectedCategory.Area == 0)
                    {
                        _selectedCategory.Area = 1;
                    }
                }

                if (_selectedCategory != null)
                {
                    if (_tournament.PatternSettings.Id != Guid.Empty)
                    {
                        if(IsBracketsExecutionType)
                        {
                            // UseExtraRound selects SingleEliminationOneThirdPlace, otherwise
                            // SingleEliminationTwoThirdPlaces. SortSportsmenList leaves an already
                            // generated bracket alone, so reselecting a category does not redraw
                            // it.
                            SortSportsmenList(_selectedCategory, _tournament.PatternSettings.DefaultBracketGenerationType, _tournament.PatternSettings.UseExtraRound ? ExecutionSchema.SingleEliminationOneThirdPlace : ExecutionSchema.SingleEliminationTwoThirdPlaces);
                        } 
                        else
                        {
                            PopulatePatternCompetionRounds(_selectedCategory);
                        }
                    }
                }

                RaisePropertyChanged(() => SelectedCategory);
                // Categories is raised as well, so the bound list re-reads items whose Area or
                // Confirmed flag may have changed.
                RaisePropertyChanged(() => Categories);
            }
        }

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

        public bool IsBracketsExecutionType
        {
            get
            {
                return _isBracketsExecutionType;
            }
            set
            {
                _isBracketsExecutionType = value;
                RaisePropertyChanged(() => IsBracketsExecutionType);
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

        public bool ShowNodesOrderNotification
        {
            get
            {
                return _showNodesOrderNotification;
            }
            set
            {
                _showNodesOrderNotification = value;
                RaisePropertyChanged(() => ShowNodesOrderNotification);
            }
        }

        public bool UseContiniousNumbering
        {
            get
            {
                return _useContiniousNumbering;
            }
            set
            {
                _useContiniousNumbering = value;
                RaisePropertyChanged(() => UseContiniousNumbering);
            }
        }

        public bool UseAreaLetter
        {
            get
            {
                return _useAreaLetter;
            }
            set
            {
                _useAreaLetter = value;
                RaisePropertyChanged(() => UseAreaLetter);
            }
        }

        public bool NodeOrderReady
        {
            get
            {
                return _nodeOrderReady;
            }
            set
            {
                _nodeOrderReady = value;
                RaisePropertyChanged(() => NodeOrderReady);
            }
        }

        public Dictionary<int, bool> NodesOrderByArea
        {
            get
            {
                return _nodesOrderByArea;
            }
            set
            {
                _nodesOrderByArea = value;
                RaisePropertyChanged(() => NodesOrderByArea);
            }
        }

        public bool YearBasedAge
        {
            get
            {
                return _yearBasedAge;
            }
            set
            {
                _yearBasedAge = value;
                RaisePropertyChanged(() => YearBasedAge);
            }
        }

        public int TournamentYear
        {
            get
            {
                return _tournamentYear;
            }
            set
            {
                _tournamentYear = value;
                RaisePropertyChanged(() => TournamentYear);
            }
        }

        public bool IsActive => true;
        /// <summary>
        /// Shown only in Stage1. A tournament that is not loaded yet gives false through the
        /// null-conditional.
        /// </summary>
        public bool ShowNextStageButton => _tournament?.State == TournamentState.Stage1;

        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand ReloadCommand { get; private set; }
        public RelayCommand PrintBracketsCommand { get; private set; }
        public RelayCommand PrintPairsOrderCommand { get; private set; }
        public RelayCommand EditCategoryCommand { get; private set; }
        public RelayCommand NextStageCommand { get; private set; }
        public RelayCommand PrintFightProtocolCommand { get; private set; }
        public RelayCommand PrintSingleFightProtocolCommand { get; private set; }
        public RelayCommand DistributeCategoriesCommand { get; private set; }
        public RelayCommand<bool> SetNodesOrderCommand { get; private set; }

        public PatternSortitionViewModel()
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];

            // The schemas are sorted by their numeric byte value, so the list follows the enum
            // values rather than their declaration order.
            ExecutionSchemas = ((ExecutionSchema[])System.Enum.GetValues(typeof(ExecutionSchema))).OrderBy(s=>(byte)s).ToList();


            // Saving is offered only for a selected category that is not yet confirmed. A
            // successful save in SaveCategory sets Confirmed, which disables the command again.
            SaveCommand = new RelayCommand(SaveCommandExecute, () => SelectedCategory != null && !SelectedCategory.Confirmed);
            ReloadCommand = new RelayCommand(ReloadCommandExecute);
            EditCategoryCommand = new RelayCommand(EditCategoryCommandExecute, () => SelectedCategory != null);
            NextStageCommand = new RelayCommand(NextStageCommandExecute, NextStageCommandCanBeExecuted);
            PrintBracketsCommand = new RelayCommand(PrintBracketsCommandExecute);
            PrintPairsOrderCommand = new RelayCommand(PrintPairsOrderCommandExecute);
            PrintFightProtocolCommand = new RelayCommand(PrintFightProtocolCommandExecute);
            PrintSingleFightProtocolCommand = new RelayCommand(PrintSingleFightProtocolCommandExecute);
            DistributeCategoriesCommand = new RelayCommand(DistributeCategoriesCommandExecute);
            // The bool argument the view passes is ignored, so the command always runs with reload
            // = true and reloads the categories after saving.
            SetNodesOrderCommand = new RelayCommand<bool>((val) => { SetNodesOrderCommandExecute(); });

            ShowNodesOrderNotification = false;
        }

        public void ReloadViewModel()
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];

            // Replaces the shared static tournament. Every later read of PatternSettings depends
            // on this call.
            _tournament = TournamentService.GetTournamentWithPatternSettings(tournamentId);

            YearBasedAge = _tournament.YearBasedAge;
            TournamentYear = _tournament.StartDate.Year;
            UseAreaLetter = _tournament?.UseAreaLetter ?? false;

            UseContiniousNumbering = _tournament.AllAreasContiniousOrder;

            // This flag chooses between bracket drawing and round tables throughout the class,
            // including in the SelectedCategory setter and SetNodesOrderCommandExecute.
            IsBracketsExecutionType = _tournament.PatternSettings.UseBracketsExecutionType;

            // Starting with an empty map lets the load handler fill each area from the Confirmed
            // flags, so old stale marks do not carry over.
            NodesOrderByArea = new Dictionary<int, bool>();

            LoadTournamentCategories();
        }

        public void SaveModel()
        {
            // Orders fights and saves all categories, but passes reload = false so the category
            // list is not fetched again afterwards.
            SetNodesOrderCommandExecute(false);
        }

        private void SaveCommandExecute()
        {
            SaveCategory(_selectedCategory);
        }

        public void SwapPeopleInBracket(List<Guid> ids)
        {
            // Exactly two athlete ids are required. Any other count, including an empty list, does
            // nothing.
            if(ids.Count != 2)
            {
                return;
            }

            // Round-robin categories are not swapped here, because only the Main elimination tree
            // is changed.
            if (SelectedCategory.BracketsInfo.ExecutionSchema != ExecutionSchema.RoundRobin)
            {
                var firstPerson = SelectedCategory.BracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == ids[0]);
                var secondPerson = SelectedCategory.BracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == ids[1]);

                // Both ids must belong to the selected category's athletes, otherwise nothing
                // changes and no dialog is shown.
                if (firstPerson != null && secondPerson != null)
                {
                    var answer = ModernDialog.ShowMessage("Вы действительно хотите поменять спортсменов местами?", "Подтвердите действие", MessageBoxButton.YesNo, null);

                    if (answer == MessageBoxResult.Yes)
                    {
                        var bracketsInfo = SelectedCategory.BracketsInfo;
                        var root = bracketsInfo.Main;

                        // The two leaves trade places in the Main tree, and the lines below trade
                        // the athletes' numbers to match their new positions.
                        BracketsHelper.SwapNodes(root, ids);

                        // Example: A has sortition number 3 and continuous number 12, and B has 7
                        // and 20. After the swap A has 7 and 20, and B has 3 and 12.
                        var firstSortitionNumber = firstPerson.SortitionNumber;
                        firstPerson.SortitionNumber = secondPerson.SortitionNumber;
                        secondPerson.SortitionNumber = firstSortitionNumber;

                        var firstContinuousNumber = firstPerson.ContinuousNumber;
                        firstPerson.ContinuousNumber = secondPerson.ContinuousNumber;
                        secondPerson.ContinuousNumber = firstContinuousNumber;

                        // A changed bracket has to be saved again, and until then NextStageCommand
                        // stays disabled.
                        SelectedCategory.Confirmed = false;

                        // With UseIndividualSequence, SetNodesOrderCommandExecute does not order
                        // fights by area, so there is nothing to mark stale and the notification
                        // is cleared.
                        if (!_tournament.PatternSettings.UseIndividualSequence)
                        {
                            if (!NodesOrderByArea.ContainsKey(SelectedCategory.Area))
                            {
                                NodesOrderByArea.Add(SelectedCategory.Area, false);
                            }
                            else
                            {
                                NodesOrderByArea[SelectedCategory.Area] = false;
                            }

                            ShowNodesOrderNotification = NodesOrderByArea.Any(n => n.Value == false);
                        }
                        else
                        {
                            ShowNodesOrderNotification = false;
                        }

                        bracketsInfo.Main = root;

                        // The same brackets object is assigned back through null, so the
                        // BracketsInfo setter runs with a different value each time and the
                        // bracket view can redraw from the changed tree.
                        SelectedCategory.BracketsInfo = null;
                        SelectedCategory.BracketsInfo = bracketsInfo;
                    }
                }
            }
        }

        private void ReloadCommandExecute()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Вы действительно хотите сформировать турнирную таблицу заново?");
            sb.AppendLine("Все внесенные ранее изменения будут потеряны");
            sb.AppendLine("Продолжить?");

            // Everything below runs only after the user answers Yes.
            var answer = ModernDialog.ShowMessage(sb.ToString(), "Подтвердите действие", MessageBoxButton.YesNo, null);

            if (answer == MessageBoxResult.Yes)
            {
                if (SelectedCategory != null)
                {
                    // An empty BracketsInfo is created so the clearing lines below have an object
                    // to write to.
                    if (SelectedCategory.BracketsInfo == null)
                    {
                        SelectedCategory.BracketsInfo = new BracketsInfo();
                    }

                    // With both Main and RoundRobin null, SortSportsmenList treats the category as
                    // not generated and makes a fresh draw instead of only re-sorting.
                    SelectedCategory.BracketsInfo.Main = null;
                    SelectedCategory.BracketsInfo.ExtraRounds = null;
                    SelectedCategory.BracketsInfo.RoundRobin = null;
                    SelectedCategory.Confirmed = false;

                    // Pattern fights and wins are reset along with draw numbers, so results
                    // entered earlier are lost on redraw.
                    foreach (var s in SelectedCategory.BracketsInfo.SportsmenInfo)
                    {
                        s.SortitionNumber = 0;
                        s.PatternFights = 0;
                        s.PatternWins = 0;
                    }

                    // A fresh draw happens only in bracket mode when settings exist. In table mode
                    // the brackets are dropped altogether in the else branch.
                    if (_tournament.PatternSettings.Id != Guid.Empty && _tournament.PatternSettings.UseBracketsExecutionType)
                    {
                        SortSportsmenList(SelectedCategory, _tournament.PatternSettings.DefaultBracketGenerationType, _tournament.PatternSettings.UseExtraRound ? ExecutionSchema.SingleEliminationOneThirdPlace : ExecutionSchema.SingleEliminationTwoThirdPlaces);

                        var bracketsInfo = SelectedCategory.BracketsInfo;

                        // The numbers are counted across all categories, so the redrawn category
                        // gets continuous numbers that follow on from the others. The indexer
                        // expects every athlete of the category to appear in its new tree or
                        // attendee list.
                        var numbers = CollectOrderedAthletes();

                        foreach (var s in bracketsInfo.SportsmenInfo)
                        {
                            s.ContinuousNumber = numbers[s.Id];
                        }

                        // Same stale-area marking as in SwapPeopleInBracket: the category's area
                        // needs its fight order rebuilt before reports can be printed.
                        if (!_tournament.PatternSettings.UseIndividualSequence)
                        {
                            if (!NodesOrderByArea.ContainsKey(SelectedCategory.Area))
                            {
                                NodesOrderByArea.Add(SelectedCategory.Area, false);
                            }
                            else
                            {
                                NodesOrderByArea[SelectedCategory.Area] = false;
                            }

                            ShowNodesOrderNotification = NodesOrderByArea.Any(n => n.Value == false);
                        }
                        else
                        {
                            ShowNodesOrderNotification = false;
                        }

                        // The object is assigned back through null so the bracket view picks up
                        // the new draw.
                        SelectedCategory.BracketsInfo = null;
                        SelectedCategory.BracketsInfo = bracketsInfo;
                    }
                    else
                    {
                        // Outside bracket mode no bracket data is kept for the category.
                        SelectedCategory.BracketsInfo = null;
                    }
                }
            }
        }

        private void EditCategoryCommandExecute()
        {
        }

        private void PrintBracketsCommandExecute()
        {
            // Reports need current fight orders. While any area is stale, the user is told to
            // build the fight sequence first and no report opens.
            if (ShowNodesOrderNotification)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("Необходимо сформировать последовательность поединков перед формирование отчета");
                sb.AppendLine("Нажмите на кнопку \"Сформировать очередность поединков\", дождитесь выполнения и запустите генерацию отчета еще раз");

                ModernDialog.ShowMessage(sb.ToString(), "Недостаточно данных для формирования отчета", MessageBoxButton.OK, null);
            }
            else
            {
                // Opens the bracket report as a modal dialog over the main window. Only the
                // tournament Id and a template path are passed, so it shows whatever has been
                // saved.
                var popup = new ReportPopup();

                popup.Owner = Application.Current.MainWindow;
                popup.DataContext = new ReportPopupViewModel()
                {
                    FormTitle = "ТУРНИРНЫЕ ТАБЛИЦЫ",
                    Id = _tournament.Id,
                    Path = "Assets\\Templates\\default\\BracketsReportDefinition.xml",
                };

                popup.ShowDialog();
            }
        }

        private void PrintPairsOrderCommandExecute()
        {
            // Same stale-order guard as the bracket report, here for the pair order report.
            if (ShowNodesOrderNotification)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("Необходимо сформировать последовательность поединков перед формирование отчета");
                sb.AppendLine("Нажмите на кнопку \"Сформировать очередность поединков\", дождитесь выполнения и запустите генерацию отчета еще раз");

                ModernDialog.ShowMessage(sb.ToString(), "Недостаточно данных для формирования отчета", MessageBoxButton.OK, null);
            }
            else
            {
                var popup = new ReportPopup();

                popup.Owner = Application.Current.MainWindow;
                popup.DataContext = new ReportPopupViewModel()
                {
                    FormTitle = "ПОРЯДОК ПОЕДИНКОВ",
                    Id = _tournament.Id,
                    Path = "Assets\\Templates\\default\\PairOrdersReportDefinition.xml",
                };

                popup.ShowDialog();
            }
        }

        private void PrintFightProtocolCommandExecute()
        {
            // Same stale-order guard, here for the fight protocol, which uses its own popup and
            // view model type.
            if (ShowNodesOrderNotification)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("Необходимо сформировать последовательность поединков перед формирование отчета");
                sb.AppendLine("Нажмите на кнопку \"Сформировать очередность поединков\", дождитесь выполнения и запустите генерацию отчета еще раз");

                ModernDialog.ShowMessage(sb.ToString(), "Недостаточно данных для формирования отчета", MessageBoxButton.OK, null);
            }
            else
            {
                var popup = new FightProtocolPopup();

                popup.Owner = Application.Current.MainWindow;
                popup.DataContext = new FightProtocolPopupViewModel()
                {
                    FormTitle = "ПРОТОКОЛ ПОЕДИНКОВ",
                    Id = _tournament.Id,
                    Path = "Assets\\Templates\\default\\FightsProtocolReportDefinition.xml",
                };

                popup.ShowDialog();
            }
        }

        private void PrintSingleFightProtocolCommandExecute()
        {
        }

        private void DistributeCategoriesCommandExecute()
        {
            // The area form gets this view's own Categories collection together with the age
            // display settings it needs to show category names.
            var popup = new PatternCategoriesAreaForm();

            popup.Owner = Application.Current.MainWindow;
            popup.DataContext = new PatternCategoriesAreaFormViewModel()
            {
                Categories = Categories,
                YearBasedAge = _tournament.YearBasedAge,
                TournamentYear = _tournament.StartDate.Year,
            };

            var dialogResult = popup.ShowDialog();

            // A result of false or null (cancelled or closed) leaves all areas unchanged.
            if (dialogResult == true)
            {
                var context = (PatternCategoriesAreaFormViewModel)popup.DataContext;

                // Categories are matched by Id through a HashSet, so the form's lists do not need
                // to hold the same instances. A category listed in more than one area ends up in
                // the last one processed, because area 5 is handled last.
                var areaIds = new HashSet<Guid>(context.AreaOneCategories.Select(c => c.Id));

                foreach (var c in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(c, 1);
                }

                areaIds = new HashSet<Guid>(context.AreaTwoCategories.Select(c => c.Id));

                foreach (var c in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(c, 2);
                }

                areaIds = new HashSet<Guid>(context.AreaThreeCategories.Select(c => c.Id));

                foreach (var c in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(c, 3);
                }

                areaIds = new HashSet<Guid>(context.AreaForCategories.Select(c => c.Id));

                foreach (var c in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(c, 4);
                }

                areaIds = new HashSet<Guid>(context.AreaFiveCategories.Select(c => c.Id));

                foreach (var c in Categories.Where(c => areaIds.Contains(c.Id)))
                {
                    MoveCategoryToArea(c, 5);
                }

                // The moves above may have marked areas stale, so the notification is recomputed
                // from the whole map.
                if (!_tournament.PatternSettings.UseIndividualSequence)
                {
                    ShowNodesOrderNotification = NodesOrderByArea.Any(n => n.Value == false);
                }
                else
                {
                    ShowNodesOrderNotification = false;
                }

                // The selected category may have moved area, so its brackets are reassigned to
                // refresh the view.
                if (SelectedCategory != null)
                {
                    var bracketsInfo = SelectedCategory.BracketsInfo;

                    SelectedCategory.BracketsInfo = null;
                    SelectedCategory.BracketsInfo = bracketsInfo;
                }
            }
        }

        private void MoveCategoryToArea(PatternCategory category, int targetArea)
        {
            // Moving to the area a category is already in does nothing, so it keeps its Confirmed
            // flag and no area becomes stale.
            if (category.Area != targetArea)
            {
                // Both areas lose their current order, because one loses fights and the other
                // gains them. Example: moving a category from area 2 to area 4 sets entries 2 and
                // 4 to false.
                if (!_tournament.PatternSettings.UseIndividualSequence)
                {
                    if (!NodesOrderByArea.ContainsKey(category.Area))
                    {
                        NodesOrderByArea.Add(category.Area, false);
                    }
                    else
                    {
                        NodesOrderByArea[category.Area] = false;
                    }

                    if (!NodesOrderByArea.ContainsKey(targetArea))
                    {
                        NodesOrderByArea.Add(targetArea, false);
                    }
                    else
                    {
                        NodesOrderByArea[targetArea] = false;
                    }
                }

                // The category must be saved again with its new area.
                category.Confirmed = false;
                category.Area = targetArea;
            }
        }

        private void SetNodesOrderCommandExecute(bool reload = true)
        {
            // Fights are renumbered only in bracket mode with a shared sequence per area. In every
            // case the method ends by saving all categories.
            if (IsBracketsExecutionType && !_tournament.PatternSettings.UseIndividualSequence)
            {
                // The continuous athlete numbers are computed once over all categories, before any
                // area is processed.
                var numbers = CollectOrderedAthletes();

                // Areas are processed in ascending order, and each area gets its own numbering
                // that starts at 1.
                foreach (var area in Categories.OrderBy(c => c.Area).Select(c => c.Area).Distinct())
                {
                    var orderDictionary = new Dictionary<int, List<Round>>();

                    // roundOrder counts rounds, not categories, so it follows the order in which
                    // categories and their depth keys are visited. Example: if category X yields
                    // depths 3, 2 and 1, they get 1, 2 and 3, and a later category Y with depths 2
                    // and 1 gets 4 and 5.
                    var roundOrder = 1;

                    foreach (var category in Categories.Where(c => c.Area == area))
                    {
                        if (!orderDictionary.ContainsKey(category.Area))
                        {
                            orderDictionary.Add(category.Area, new List<Round>());
                        }

                        var dic = new Dictionary<int, List<TournamentPair>>();

                        // Fills dic with the category's bracket pairs grouped by depth. The depth
                        // becomes the main sort key for the fight order.
                        BracketsHelper.CollectCategoryBracketNodes(category, dic);

                        orderDictionary[category.Area].RemoveAll(r => r.CategoryId == category.Id);

                        foreach (var rd in dic.Keys.ToList())
                        {
                            var round = new Round()
                            {
                                CategoryName = category.DisplayName(_tournament.YearBasedAge, _tournament.StartDate.Year) ?? string.Empty,
                                CategoryId = category.Id,
                                CategoryOrder = roundOrder,
                                CategoryGender = category.Gender,
                                CategoryMaxAge = category.MaxAge,
                                Depth = rd,
                                IsRoundRobin = category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin
                            };

                            // Only pairs with both a Left and a Right child are fights, so
                            // single-athlete leaves are dropped. Inside a depth, fights keep the
                            // Order they already had.
                            round.Nodes = dic[rd].Where(p => p != null).Where(p => p.Left != null && p.Right != null).OrderBy(n => n.Order).Select(n =>
                                new Node
                                {
                                    Name = n.NodeName, 
                                    IsEmpty = n.PersonId == Guid.Empty, 
                                    Order = n.Order,
                                    PairId = n.Id,
                                    LeftPersonId = n.Left.PersonId,
                                    RightPersonId = n.Right.PersonId,
                                    LeftOrder = n.Left.Order,
                                    RightOrder = n.Right.Order,
                                    Left = category.People.FirstOrDefault(p => p.Id == n.Left.PersonId),
                                    Right = category.People.FirstOrDefault(p => p.Id == n.Right.PersonId)
                                }).ToList();

                            // Each Round copies the pair Id, node name and depth, which
                            // RefreshNodeOrders uses to find the real pair again.
                            orderDictionary[category.Area].Add(round);

                            roundOrder += 1;
                        }

                        // Athletes missing from the numbering keep their previous continuous
                        // number.
                        foreach (var person in category.BracketsInfo.SportsmenInfo)
                        {
                            if (numbers.ContainsKey(person.Id))
                            {
                                person.ContinuousNumber = numbers[person.Id];
                            }
                        }
                    }

                    int order = 1;

                    // Deeper rounds come first, and rounds of equal depth are ordered by
                    // CategoryOrder. Continuing the example, the order is X3, X2, Y2, X1, Y1,
                    // because negative depths sort after every positive one.
                    foreach (var round in orderDictionary[area].OrderByDescending(r => r.Depth).ThenBy(r => r.CategoryOrder))
                    {
                        foreach (var item in round.Nodes)
                        {
                            item.Order = order;
                            order += 1;
                        }
                    }

                    // The numbers above are set only on the Node copies. RefreshNodeOrders repeats
                    // the ordering and writes the numbers onto the actual TournamentPair objects
                    // that get saved.
                    RefreshNodeOrders(orderDictionary[area]);
                }
            }

            // Runs even when ordering was skipped, so table-mode categories are still saved.
            SaveAllCategory(Categories, reload);
        }

        private void NextStageCommandExecute()
        {
            // The state is only raised to Stage2, never lowered, so returning to this page from a
            // later stage does not demote the tournament.
            if (_tournament.State < TournamentState.Stage2)
            {
                TournamentService.UpdateTournamentState(_tournament, TournamentState.Stage2);
            }

            // Navigation happens only when the main window is the application's MainWindow type.
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow?.RestoreStage2Group();
                mainWindow?.RestoreHelpGroup();

                // Goes to the execution menu page with the fragment #1 and loads its content
                // asynchronously without cancellation.
                var uri = new Uri("/Pages/ExecutionMenu.xaml#1", UriKind.Relative);

                if (mainWindow != null)
                {
                    mainWindow.ContentSource = uri;
                    mainWindow.ContentLoader.LoadContentAsync(uri, System.Threading.CancellationToken.None);
                }
            }
        }

        private bool NextStageCommandCanBeExecuted()
        {
            // Enabled only when every category is confirmed. Categories that are not loaded give
            // false, while an empty loaded collection gives true.
            if (Categories != null)
            {
                return Categories.All(c => c.Confirmed);
            }

            return false;
        }

        private void LoadTournamentCategories(Guid? categoryId = null)
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];

            // Clearing the selection first means no automatic save, because the SelectedCategory
            // setter saves only between two non-null categories.
            Categories = null;
            SelectedCategory = null;

            IsBusy = true;

            var worker = new BackgroundWorker();

            NoRecordsFound = false;

            // Runs off the UI thread. An exception is not rethrown but stored as the result, and a
            // null list from the service also becomes a null result.
            worker.DoWork += (object o, DoWorkEventArgs ea) =>
            {
                try
                {
                    var list = TournamentService.GetActiveTournamentPatternCategories(tournamentId);

                    if (list != null)
                    {
                        ea.Result = list
                                    .OrderBy(r => r.MaxAge)
                                    .ThenByDescending(r => (int)r.Gender)
                                    .ThenBy(r => r.Name)
                                    .ThenBy(r => r.Area)
                                    .ToList();
                    }
                    else
                    {
                        ea.Result = null;
                    }
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };

            // Only a category sequence fills the list. A null result or a stored exception leaves
            // Categories null with no message and only clears IsBusy.
            worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) =>
            {
                if (ea.Result is IEnumerable<PatternCategory> data)
                {
                    // Sort order: youngest maximum age first, then higher gender value, then name,
                    // then area.
                    Categories = new ObservableCollection<PatternCategory>(data
                                                                            .OrderBy(r => r.MaxAge)
                                                                            .ThenByDescending(r => (int)r.Gender)
                                                                            .ThenBy(r => r.Name)
                                                                            .ThenBy(r => r.Area));


                    // With no id the first category is selected. A given id that is not found
                    // leaves the selection null. Setting it also runs the draw in the setter.
                    if (!categoryId.HasValue)
                    {
                        SelectedCategory = Categories.FirstOrDefault();
                    }
                    else
                    {
                        SelectedCategory = Categories.FirstOrDefault(c => c.Id == categoryId.Value);
                    }

                    // A loaded but empty list shows the no-records state. A failed load does not.
                    NoRecordsFound = Categories.Count == 0;

                    if (!_tournament.PatternSettings.UseIndividualSequence)
                    {
                        foreach (int area in Categories.Select(c => c.Area).Distinct())
                        {
                            if (!NodesOrderByArea.ContainsKey(area))
                            {
                                // An area counts as current only if all of its categories are
                                // confirmed. Example: area 1 with one confirmed and one
                                // unconfirmed category gets false, which turns the notification
                                // on.
                                NodesOrderByArea.Add(area, Categories.Where(c => c.Area == area).All(c=>c.Confirmed));
                            }
                            else
                            {
                                NodesOrderByArea[area] = Categories.Where(c => c.Area == area).All(c => c.Confirmed);
                            }
                        }

                        ShowNodesOrderNotification = NodesOrderByArea.Any(n => n.Value == false);
                    }
                    else
                    {
                        ShowNodesOrderNotification = false;
                    }

                    // The brackets of the newly selected category are reassigned so the view draws
                    // the result of the setter's draw.
                    if (SelectedCategory != null)
                    {
                        var bracketsInfo = SelectedCategory.BracketsInfo;

                        SelectedCategory.BracketsInfo = null;
                        SelectedCategory.BracketsInfo = bracketsInfo;
                    }
                }

                IsBusy = false;

                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }

        public void PopulatePatternCompetionRounds(PatternCategory category)
        {
            // Needs a category with at least one table round, otherwise nothing changes.
            if (category != null && category.TableFormatInfo != null && category.TableFormatInfo.Rounds != null && category.TableFormatInfo.Rounds.Count > 0)
            {
                foreach (var round in category.TableFormatInfo.Rounds)
                {
                    // Each round lists its athletes by sortition number and starts collapsed.
                    round.Athletes = round.Athletes.OrderBy(c => c.SortitionNumber).ToList();
                    round.IsCollapsed = true;
                }

                // Only the last round is left expanded.
                category.TableFormatInfo.Rounds.Last().IsCollapsed = false;
            }
        }

        public void SortSportsmenList(PatternCategory category, BracketGenerationType defaultGenerationType, ExecutionSchema defaultExecutionSchem)
        {
            // Draws athletes only into an empty bracket. A category that already has a Main tree
            // or round-robin data just has its athlete list re-sorted by sortition number. Nothing
            // happens when BracketsInfo or SportsmenInfo is null.
            if (category != null)
            {
                // если сетка уже сгенерированна, не трогаем участников
                var isBracketsGenerated = category.BracketsInfo?.Main != null || category.BracketsInfo?.RoundRobin != null;

                if (category.BracketsInfo != null)
                {
                    if (category.BracketsInfo.SportsmenInfo != null)
                    {
                        if (isBracketsGenerated)
                        {
                            category.BracketsInfo.SportsmenInfo = category.BracketsInfo.SportsmenInfo.OrderBy(c => c.SortitionNumber).ToList();
                        }
                        else
                        {
                            List<ShortSportsmanInfo> list;

                            // Seeded with the millisecond part of the current time, a value from 0
                            // to 999.
                            var rnd = new Random(DateTime.Now.Millisecond);

                            // Fills the shared tournament when this runs before ReloadViewModel
                            // has loaded it.
                            if (_tournament == null)
                            {
                                _tournament = TournamentService.GetTournament((Guid)Application.Current.Properties["TournamentId"]);
                            }

                            // With manual sortition the preset ManualSortition values set the
                            // order. Otherwise each athlete is given a random key once, and the
                            // list is sorted by it.
                            if (_tournament.UseManualSortition)
                            {
                                list = category.BracketsInfo.SportsmenInfo.OrderBy(c => c.ManualSortition).ToList();
                            }
                            else
                            {
                                list = category.BracketsInfo.SportsmenInfo.OrderBy(c => rnd.Next()).ToList();
                            }

                            // Draw numbers start at 1 in list order. Example: a shuffle of A, B, C
                            // into C, A, B gives C 1, A 2 and B 3.
                            for (int i = 0; i < list.Count; i++)
                            {
                                list[i].SortitionNumber = i + 1;
                            }

                            category.BracketsInfo.SportsmenInfo = list;

                            // The schema is stored before the bracket is built, so the tree is
                            // built for the chosen schema.
                            category.BracketsInfo.ExecutionSchema = defaultExecutionSchem;

                            // The bracket is built from the numbered list, then SetExecutionOrder
                            // sets the order of fights inside the category.
                            BracketsHelper.BindInitialBrackets(category, defaultGenerationType, defaultExecutionSchem, useManualSortition: _tournament.UseManualSortition);

                            BracketsHelper.SetExecutionOrder(category);
                        }
                    }
                }
            }
        }

        private void RefreshNodeOrders(List<Round> rounds)
        {
            // A single counter runs over all rounds passed in, one area's rounds per call, so the
            // result matches the numbering in SetNodesOrderCommandExecute.
            int order = 1;

            // Same ordering as SetNodesOrderCommandExecute, with CategoryId added as a last
            // tie-break.
            foreach (var round in rounds.OrderByDescending(c => c.Depth).ThenBy(c => c.CategoryOrder).ThenBy(c => c.CategoryId).ToList())
            {
                var category = Categories.FirstOrDefault(c => c.Id == round.CategoryId);

                if (category != null)
                {
                    foreach (var node in round.Nodes)
                    {
                        // Placeholder with an empty Id. If no real pair is found, the order is
                        // written to this local object and lost, but the counter still moves on.
                        var pair = new TournamentPair() { Id = Guid.Empty };

                        // Nodes named with an RR prefix are looked up among the round-robin rounds
                        // by pair Id.
                        if (node.Name != null && node.Name.StartsWith("RR"))
                        {
                            pair = category.BracketsInfo.RoundRobin.Rounds.FirstOrDefault(rr => rr.Pair.Id == node.PairId).Pair;
                        }
                        else if (round.Depth == -100 || round.Depth > 0)
                        {
                            // Depth -100 and positive depths are searched in the Main tree.
                            BracketsHelper.FindNodeByPairId(category.BracketsInfo.Main, node.PairId, ref pair);
                        }
                        else if (round.Depth == -50)
                        {
                            // Depth -50 is searched only in the first extra round's bracket.
                            BracketsHelper.FindNodeByPairId(category.BracketsInfo.ExtraRounds[0].Brackets, node.PairId, ref pair);
                        }
                        else if (round.Depth < 0 && round.Depth > -50)
                        {
                            // Depths between -50 and 0 may sit in either of the first two extra
                            // rounds, and the loop stops once pair has a non-empty Id.
                            for (int i = 0; i <= 1; i++)
                            {
                                BracketsHelper.FindNodeByPairId(category.BracketsInfo.ExtraRounds[i].Brackets, node.PairId, ref pair);

                                if (pair.Id != Guid.Empty)
                                {
                                    break;
                                }
                            }
                        }

                        // Writes the sequence number onto the pair object inside the category's
                        // brackets, which SaveAllCategory then saves.
                        pair.Order = order;
                        order += 1;
                    }
                }
            }
        }

        private void SaveCategory(PatternCategory selectedCategory)
        {
            // The category is captured by the closures, so saving the previous selection still
            // works after SelectedCategory has moved on.
            IsBusy = true;

            var worker = new BackgroundWorker();

            worker.DoWork += (object o, DoWorkEventArgs ea) =>
            {
                try
                {
                    // An exception is stored as the result, so the completed handler handles it
                    // like a failed save.
                    ea.Result = TournamentService.SaveTournamentPatternCategory(selectedCategory);
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };

            worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) =>
            {
                // Only a boolean true confirms the category. False or an exception shows an error,
                // using the exception message when there is one.
                if (ea.Result is bool && (bool)ea.Result)
                {
                    selectedCategory.Confirmed = true;
                }
                else
                {
                    ModernDialog.ShowMessage((ea.Result as Exception)?.Message ?? "Что-то пошло не так! Информация не сохранена!", "ОШИБКА", MessageBoxButton.OK);
                }

                IsBusy = false;

                // Raised so the list shows the new Confirmed flag.
                RaisePropertyChanged(() => Categories);

                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }

        private void SaveAllCategory(IEnumerable<PatternCategory> categories, bool reload = true)
        {
            IsBusy = true;

            var worker = new BackgroundWorker();

            // The selection is captured now, so the reload after saving can select the same
            // category again.
            var selectedCategory = SelectedCategory;

            worker.DoWork += (object o, DoWorkEventArgs ea) =>
            {
                try
                {
                    var saved = true;
                    foreach (var c in categories)
                    {
                        // The call runs before the AND, so every category is saved even after an
                        // earlier one has failed. The result is true only if all saves succeed.
                        var result = TournamentService.SaveTournamentPatternCategory(c);
                        saved = saved && result;
                    }

                    if (IsBracketsExecutionType)
                    {
                        // In bracket mode the continuous numbers over all categories are sent as
                        // one batch after the category saves.
                        TournamentService.SetContiniousAthleteNumbers(CollectOrderedAthletes());
                    }

                    ea.Result = saved;
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };

            worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) =>
            {
                // Anything other than a boolean true, including an exception, counts as a failure.
                var saved = ea.Result is bool && (bool)ea.Result;

                if (saved)
                {
                    // результаты приготовления для всех областей
                    NodesOrderByArea.Clear();
                }
                else
                {
                    // On failure the stale-area marks are kept, so the report commands stay
                    // blocked.
                    ModernDialog.ShowMessage((ea.Result as Exception)?.Message ?? "Что-то пошло не так! Информация не сохранена!", "ОШИБКА", MessageBoxButton.OK);
                }

                IsBusy = false;

                // Reloads only after a successful save and when asked to. SaveModel passes false.
                if (reload && saved)
                {
                    // The reload fetches all categories again and rebuilds NodesOrderByArea from
                    // the saved Confirmed flags.
                    LoadTournamentCategories(selectedCategory?.Id);
                }

                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }

        private Dictionary<Guid, int> CollectOrderedAthletes()
        {
            // Collect people numbers
            // Сортировка весовых категорий будет влиять на нумерацию
            int continuousNumber = 1;
            // Numbers every athlete of every category in one sequence, keyed by person Id. Add
            // throws if the same person Id appears twice.
            Dictionary<Guid, int> athleteNumbers = new Dictionary<Guid, int>();

            // Categories are numbered in this order: higher gender value first, then maximum age,
            // then display name. This is a different order from the one used to show the list.
            foreach (var brackets in Categories.OrderByDescending(r => (int)r.Gender).ThenBy(r => r.MaxAge).ThenBy(r => r.DisplayName(_tournament.YearBasedAge, _tournament.StartDate.Year)).Select(c => c.BracketsInfo))
            {
                // Elimination categories are numbered from the leaves of their Main tree, and a
                // category without a tree adds nothing.
                if (brackets.Main != null && brackets.ExecutionSchema != ExecutionSchema.RoundRobin)
                {
                    FillDictionary(brackets.Main, ref athleteNumbers, ref continuousNumber);
                }

                // Round-robin categories are numbered in attendee order. Example: a 4-leaf bracket
                // followed by a 3-attendee round robin gives 1 to 4, then 5 to 7.
                if (brackets.ExecutionSchema == ExecutionSchema.RoundRobin && brackets.RoundRobin != null)
                {
                    foreach (var a in brackets.RoundRobin.Attendies)
                    {
                        athleteNumbers.Add(a.TournamentPersonId, continuousNumber);
                        continuousNumber += 1;
                    }
                }
            }

            return athleteNumbers;
        }

        private void FillDictionary(TournamentPair node, ref Dictionary<Guid, int> athleteNumbers, ref int currentNumber)
        {
            // Recurses left before right and numbers only leaves, so athletes are numbered in
            // their left-to-right order in the tree.
            if (node == null)
            {
                return;
            }

            FillDictionary(node.Left, ref athleteNumbers, ref currentNumber);
            FillDictionary(node.Right, ref athleteNumbers, ref currentNumber);

            // Only a leaf holds an athlete. Example: a root whose Left is a pair of A and B and
            // whose Right is leaf C gives A 1, B 2 and C 3.
            if (node.Left == null && node.Right == null)
            {
                athleteNumbers.Add(node.PersonId, currentNumber);
                currentNumber += 1;
            }
        }
    }
}
