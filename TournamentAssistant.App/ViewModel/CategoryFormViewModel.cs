/*
 * Lets the user split a tournament category's athletes into subgroups and save the result. Setting
 * TournamentId loads all categories on a background worker. Assigning Categories selects the first
 * one, and selecting a category rebuilds SubGroups from its SubCategories. Assigning SubGroups
 * writes the list back into the selected category and updates the button text and the empty flag.
 * Adding or removing a subgroup pools the category's athletes with those of its subgroups,
 * shuffles them, deals them round-robin into the subgroups and marks the category IsDirty. Saving
 * checks subgroup sizes, then sends the dirty categories to TournamentService on a background
 * worker and closes the form on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using TournamentAssistant.Core.Models;
using System.Collections.ObjectModel;
using TournamentAssistant.Core.Services;
using TournamentAssistant.Core.Enums;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class CategoryFormViewModel : ViewModelBase
    {
        private bool _showNotification;
        private bool _showErrorMessage;
        private bool _loading;
        private Guid _tournamentId;
        private bool _noSubGroupsFound;
        private string _errorMessage;
        private ObservableCollection<TournamentCategory> _categories;
        private TournamentCategory _selectedCategory;
        private string _addButtonContent;
        private ObservableCollection<TournamentCategory> _subGroups;
        private TournamentCategory _selectedSubGroup;
        private bool _yearBasedAge;
        private int _tournamentYear;

        /// <summary>
        /// Group letters are picked by zero-based position: subgroup number n takes the character
        /// at index n-1, so the array's length bounds how many numbered subgroups can get a letter.
        /// </summary>
        private readonly char[] _groupLetters = "АБВГДЕЖЗИКЛМНОПРСТУФХЦЧШЩЭЮЯ".ToCharArray();

        /// <summary>
        /// Уведомление
        /// </summary>
        public bool ShowNotification
        {
            get
            {
                return _showNotification;
            }
            set
            {
                _showNotification = value;
                RaisePropertyChanged(() => ShowNotification);
            }
        }

        /// <summary>
        /// Флаг отображения сообщения об ошибке
        /// </summary>
        public bool ShowErrorMessage
        {
            get
            {
                return _showErrorMessage;
            }
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }

        /// <summary>
        /// Флаг загрузки
        /// </summary>
        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        /// <summary>
        /// Идентификатор турнира, для которого будут отображаться категории/подгруппы
        /// </summary>
        public Guid TournamentId
        {
            get
            {
                return _tournamentId;
            }
            // Only a non-empty id starts an asynchronous load. Guid.Empty just stores the value
            // and leaves Categories as it was.
            set
            {
                _tournamentId = value;
                if (_tournamentId != Guid.Empty)
                    LoadCategories();

                RaisePropertyChanged(() => TournamentId);
            }
        }

        /// <summary>
        /// Полигоны не найдены
        /// </summary>
        public bool NoSubGroupsFound
        {
            get
            {
                return _noSubGroupsFound;
            }
            set
            {
                _noSubGroupsFound = value;
                RaisePropertyChanged(() => NoSubGroupsFound);
            }
        }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Категории для отображения
        /// </summary>
        public ObservableCollection<TournamentCategory> Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                _categories = value;
                RaisePropertyChanged(() => Categories);

                // A non-null list selects its first item, which in turn rebuilds SubGroups. An
                // empty list sets SelectedCategory to null, and SubGroups then keeps its previous
                // value.
                if (_categories != null)
                    SelectedCategory = _categories.FirstOrDefault();
            }
        }

        /// <summary>
        /// Выбранная категория
        /// </summary>
        public TournamentCategory SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                _selectedCategory = value;
                if (_selectedCategory != null)
                {
                    // SubCategories must not be null here, since OrderBy is called on it directly.
                    // The order is age, weight, gender, name and finally GroupNumber, and
                    // assigning SubGroups writes this order back into SubCategories.
                    SubGroups = new ObservableCollection<TournamentCategory>(_selectedCategory.SubCategories.OrderBy(c => c.MinAge).ThenBy(s => s.MinWeight).ThenBy(s => s.Gender).ThenBy(s => s.Name).ThenBy(s => s.GroupNumber));
                }
                RaisePropertyChanged(() => SelectedCategory);
            }
        }

        /// <summary>
        /// Надпись на кнопке "Добавить подгруппу"
        /// </summary>
        public string AddButtonContent
        {
            get
            {
                return _addButtonContent;
            }
            set
            {
                _addButtonContent = value;
                RaisePropertyChanged(() => AddButtonContent);
            }
        }

        /// <summary>
        /// Подгруппы для отображения
        /// </summary>
        public ObservableCollection<TournamentCategory> SubGroups
        {
            get
            {
                return _subGroups;
            }
            set
            {
                _subGroups = value;
                RaisePropertyChanged(() => SubGroups);
                // The button text and NoSubGroupsFound both follow the same test: a null list and
                // an empty list count alike.
                AddButtonContent = _subGroups == null || _subGroups.Count == 0 ? "Разбить на подгруппы" : "Добавить подгруппу";
                NoSubGroupsFound = _subGroups == null || _subGroups.Count == 0;

                // Keeps the model in step with the view. Every non-null assignment replaces the
                // selected category's SubCategories with a copy of the shown list, so
                // SelectedCategory must be set before SubGroups is assigned a non-null value. The
                // constructor's null assignment is the only one that skips this.
                if (_subGroups != null)
                {
                    SelectedCategory.SubCategories = SubGroups.ToList();
                }
            }
        }

        /// <summary>
        /// Выбранная подгруппа
        /// </summary>
        public TournamentCategory SelectedSubGroup
        {
            get
            {
                return _selectedSubGroup;
            }
            set
            {
                _selectedSubGroup = value;
                RaisePropertyChanged(() => SubGroups);
            }
        }

        /// <summary>
        /// Set once, in the constructor, from the loaded tournament.
        /// </summary>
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

        /// <summary>
        /// Year of the tournament's StartDate, set in the constructor.
        /// </summary>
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

        /// <summary>
        /// Команда сохранения
        /// </summary>
        public RelayCommand SaveCommand { get; private set; }

        /// <summary>
        /// Команда добавления подгруппы
        /// </summary>
        public RelayCommand AddSubGroupCommand { get; private set; }

        /// <summary>
        /// Команда удаления подгруппы
        /// </summary>
        public RelayCommand RemoveGroupCommand { get; private set; }

        /// <summary>
        /// Создает экземпляр класса <see cref="CategoryFormViewModel"/> 
        /// </summary>
        public CategoryFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;

            // Always enabled, so the subgroup-size check runs inside SaveCommandExecute, where a
            // refusal can show a message.
            SaveCommand = new RelayCommand(SaveCommandExecute, () => true, false);
            // && binds tighter than ||. The command is enabled when the selected category has more
            // than two athletes and no subgroups yet, or when SubGroups exists and each subgroup
            // holds at least two; an empty SubGroups passes, since All is true on no items.
            // Example: 3 athletes with no subgroups pass the first branch, while subgroups of 2
            // and 1 fail both.
            AddSubGroupCommand = new RelayCommand(AddSubGroupCommandExecute, () => _selectedCategory != null && _selectedCategory.People.Count > 2 && _selectedCategory.SubCategories.Count == 0 || SubGroups != null && SubGroups.All(c => c.People.Count >= 2), false);
            RemoveGroupCommand = new RelayCommand(RemoveGroupCommandExecute, () => SelectedSubGroup != null, false);

            NoSubGroupsFound = true;
            SubGroups = null;

            // The tournament id comes from application properties, not from TournamentId, so that
            // key must be set before this view model is built. Unboxing a missing (null) entry to
            // Guid throws.
            Tournament tournament = TournamentService.GetTournamentWithCategories((Guid)Application.Current.Properties["TournamentId"]);

            YearBasedAge = tournament.YearBasedAge;
            TournamentYear = tournament.StartDate.Year;

            // Shows the notification for any tournament state past Stage1.
            ShowNotification = tournament.State > TournamentState.Stage1;
        }

        /// <summary>
        /// Categories must already be loaded for the second check, since Where is called on it
        /// directly.
        /// </summary>
        private bool CanExecute()
        {
            // Saving is allowed only when subgroups exist and each has at least two athletes, in
            // the shown category and in every other changed one. Null SubGroups is refused.
            return SubGroups != null && SubGroups.All(c => c.People.Count >= 2)
                && Categories.Where(c => c.IsDirty).All(c => c.SubCategories.All(s => s.People.Count >= 2));
        }

        /// <summary>
        /// Adding a subgroup re-deals every athlete of the selected category. The first press
        /// creates subgroups 1 and 2, each later press appends one numbered above the current
        /// maximum, and the shuffled pool is then spread over all of them.
        /// </summary>
        private void AddSubGroupCommandExecute()
        {
            GetTmpCategories(out var people, out var tmpCategories);

            if (tmpCategories.Count == 0)
            {
                // Splitting starts with two subgroups at once, since one would hold everyone. Each
                // copies the parent's age, weight, gender, name and execution schema, links to it
                // through ParentCategoryId and BracketsInfo, and starts with an empty People list
                // for BindSportsmenToSubgroups to fill.
                tmpCategories.Add(new TournamentCategory
                {
                    Id = Guid.NewGuid(),
                    TournamentId = _selectedCategory.TournamentId,
                    Area = 1,
                    AgeCategory = _selectedCategory.AgeCategory,
                    Gender = _selectedCategory.Gender,
                    MinAge = _selectedCategory.MinAge,
                    MaxAge = _selectedCategory.MaxAge,
                    MinWeight = _selectedCategory.MinWeight,
                    MaxWeight = _selectedCategory.MaxWeight,
                    Name = _selectedCategory.Name,
                    ParentCategoryId = _selectedCategory.Id,
                    BracketsInfo = new BracketsInfo()
                    {
                        TournamentCategoryId = _selectedCategory.Id,
                        ExecutionSchema = _selectedCategory.BracketsInfo.ExecutionSchema
                    },
                    GroupNumber = 1,
                    GroupLetter = Convert.ToChar(_groupLetters[0]).ToString().ToUpper(),
                    People = new List<Sportsman>()
                }); ;

                tmpCategories.Add(new TournamentCategory
                {
                    Id = Guid.NewGuid(),
                    TournamentId = _selectedCategory.TournamentId,
                    Area = 1,
                    AgeCategory = _selectedCategory.AgeCategory,
                    Gender = _selectedCategory.Gender,
                    MinAge = _selectedCategory.MinAge,
                    MaxAge = _selectedCategory.MaxAge,
                    MinWeight = _selectedCategory.MinWeight,
                    MaxWeight = _selectedCategory.MaxWeight,
                    Name = _selectedCategory.Name,
                    ParentCategoryId = _selectedCategory.Id,
                    BracketsInfo = new BracketsInfo()
                    {
                        TournamentCategoryId = _selectedCategory.Id,
                        ExecutionSchema = _selectedCategory.BracketsInfo.ExecutionSchema
                    },
                    GroupNumber = 2,
                    GroupLetter = Convert.ToChar(_groupLetters[1]).ToString().ToUpper(),
                    People = new List<Sportsman>()
                });
            }
            else
            {
                // GroupNumber is nullable. With existing groups 1 and 2 the maximum is 2, so the
                // new subgroup gets number 3 and the letter at index 2.
                var maxGroupNumber = tmpCategories.Max(c => c.GroupNumber);

                TournamentCategory newCategory = new TournamentCategory
                {
                    Id = Guid.NewGuid(),
                    TournamentId = _selectedCategory.TournamentId,
                    Area = 1,
                    AgeCategory = _selectedCategory.AgeCategory,
                    Gender = _selectedCategory.Gender,
                    MinAge = _selectedCategory.MinAge,
                    MaxAge = _selectedCategory.MaxAge,
                    MinWeight = _selectedCategory.MinWeight,
                    MaxWeight = _selectedCategory.MaxWeight,
                    Name = _selectedCategory.Name,
                    ParentCategoryId = _selectedCategory.Id
                };
                newCategory.BracketsInfo = new BracketsInfo()
                {
                    TournamentCategoryId = _selectedCategory.Id,
                    ExecutionSchema = _selectedCategory.BracketsInfo.ExecutionSchema
                };


                newCategory.GroupNumber = maxGroupNumber == null ? null : maxGroupNumber + 1;
                newCategory.GroupLetter = Convert.ToChar(_groupLetters[0]).ToString().ToUpper();
                newCategory.People = new List<Sportsman>();
                newCategory.GroupLetter = Convert.ToChar(_groupLetters[(int)newCategory.GroupNumber - 1]).ToString().ToUpper();

                tmpCategories.Add(newCategory);
            }

            // Athletes already placed in older subgroups are in the pool too, so adding a subgroup
            // reshuffles the whole category rather than moving just a few athletes.
            BindSportsmenToSubgroups(people, tmpCategories);

            // Ordered only by GroupNumber here, unlike the multi-key order used when a category is
            // selected.
            SubGroups = new ObservableCollection<TournamentCategory>(tmpCategories.OrderBy(s => s.GroupNumber));

            // The dirty flag is what makes CanExecute and the save include this category.
            SelectedCategory.IsDirty = true;
        }

        /// <summary>
        /// Deals athletes round-robin in list order, so subgroup sizes differ by at most one. With
        /// 7 athletes and 3 subgroups, the subgroups get athletes 1,4,7 / 2,5 / 3,6. Each athlete's
        /// TournamentCategoryId is pointed at its new subgroup.
        /// </summary>
        private void BindSportsmenToSubgroups(List<Sportsman> people, List<TournamentCategory> tmpCategories)
        {
            foreach (var item in tmpCategories)
            {
                // The pool already contains these subgroups' athletes; without clearing first,
                // they would appear twice.
                item.People.Clear();
            }

            int i = 0;

            while (i < people.Count)
            {
                for (int j = 0; j < tmpCategories.Count; j++)
                {
                    var spm = people[i];
                    spm.TournamentCategoryId = tmpCategories[j].Id;
                    tmpCategories[j].People.Add(spm);
                    i++;

                    if (i == people.Count)
                        break;
                }
            }

            // The pool is a separate list copied in GetTmpCategories, so emptying the parent's own
            // list loses nobody: the athletes now belong to the subgroups.
            SelectedCategory.People.Clear();
        }

        /// <summary>
        /// Builds the pool from the parent's own athletes plus those of each stored subgroup, then
        /// shuffles it by sorting on random keys. The subgroup list is a new list holding the same
        /// objects as SubGroups, or an empty list when SubGroups is null.
        /// </summary>
        private void GetTmpCategories(out List<Sportsman> people, out List<TournamentCategory> tmpCategories)
        {
            people = _selectedCategory.People.ToList();
            if (_selectedCategory.SubCategories != null && _selectedCategory.SubCategories.Count > 0)
            {
                foreach (var item in _selectedCategory.SubCategories)
                {
                    people.AddRange(item.People);
                }
            }

            // The seed is the current millisecond component, so it ranges from 0 to 999.
            Random rng = new Random(DateTime.Now.Millisecond);
            people = people.OrderBy(c => rng.Next()).ToList();

            tmpCategories = SubGroups == null ? new List<TournamentCategory>() : SubGroups.ToList();
        }

        /// <summary>
        /// Удаление полигона
        /// </summary>
        private void RemoveGroupCommandExecute()
        {
            // Removal pools and shuffles all athletes first, then drops the chosen subgroup by Id.
            // SelectedSubGroup must be set, which the command's CanExecute requires.
            GetTmpCategories(out var people, out var tmpCategories);

            TournamentCategory tmpCategory = tmpCategories.FirstOrDefault(c => c.Id == SelectedSubGroup.Id);

            if (tmpCategory != null)
                tmpCategories.Remove(tmpCategory);

            // A single remaining subgroup would be the whole category, so all subgroups are
            // dropped and the pool goes back to the parent with TournamentCategoryId reset.
            // Example: removing one of two subgroups of 3 and 2 athletes returns all 5 to the
            // parent.
            if (tmpCategories.Count == 1)
            {
                // если остался один полигон, очищаем его
                tmpCategories.Clear();
                // возвращаем спортсменов
                SelectedCategory.People = people;

                foreach (var item in people)
                {
                    item.TournamentCategoryId = SelectedCategory.Id;
                }
            }
            else
            {
                //Расфасовка спортсменов по полигонам при условии, что в группе их будет поровну
                tmpCategories = tmpCategories.OrderBy(c => c.GroupNumber).ToList();

                // выставляем нумерацию полигонов
                for (int i = 0; i < tmpCategories.Count; i++)
                {
                    // Renumbers from 1 so no gap is left. Removing group 2 of groups 1, 2 and 3
                    // turns 3 into 2, with the letter at index 1.
                    tmpCategories[i].GroupNumber = i + 1;
                    tmpCategories[i].GroupLetter = Convert.ToChar(_groupLetters[i]).ToString().ToUpper();
                }

                // The remaining subgroups are refilled from the full shuffled pool, not just from
                // the removed subgroup's athletes.
                BindSportsmenToSubgroups(people, tmpCategories);
            }

            // выставляем нумерацию полигонов
            for (int i = 0; i < tmpCategories.Count; i++)
            {
                // Runs after both branches. In the single-subgroup case the list is already empty,
                // so this does nothing.
                tmpCategories[i].GroupNumber = i + 1;
            }

            // An empty list here sets NoSubGroupsFound and writes an empty SubCategories list to
            // the parent.
            SubGroups = new ObservableCollection<TournamentCategory>(tmpCategories.OrderBy(s => s.GroupNumber));
            SelectedCategory.IsDirty = true;
        }

        /// <summary>
        /// Сохранение результатов
        /// </summary>
        private void SaveCommandExecute()
        {
            // Sizes are checked on the UI thread before any work starts. A refusal shows the fixed
            // message and leaves Loading off.
            if (!CanExecute())
            {
                ShowErrorMessage = true;
                ErrorMessage = "Минимальное количество спортсменов в каждой подгруппе должно быть не меньше 2";
                return;
            }

            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;

            // The service call runs on a worker thread. Exceptions are caught and stored in
            // Result, so the completion handler sees either a bool or an Exception.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

            worker.DoWork += (object o, DoWorkEventArgs ea) =>
            {
                try
                {
                    // Saves the categories changed in this form (IsDirty), whose draw is reset.
                    ea.Result = TournamentService.SaveCategoriesWithSubgroups(Categories.Where(c => c.IsDirty).ToList());
                }
                catch (Exception e)
                {
                    ea.Result = e;
                }
            };

            worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) =>
            {
                // Runs on the UI thread. A failed save keeps the form open with the error shown;
                // a save that went through closes the first open CategoryForm with DialogResult
                // true.
                if (!(ea.Result is bool saved && saved))
                {
                    // A false result, or any non-Exception result, falls back to the fixed
                    // message.
                    ErrorMessage = (ea.Result as Exception)?.Message ?? "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                    Loading = false;
                    worker.Dispose();
                    return;
                }
                // Only the first CategoryForm found is closed. When the form was opened with
                // ShowDialog, that call returns the true DialogResult to the caller.
                foreach (Window item in Application.Current.Windows)
                {
                    if (item is CategoryForm)
                    {
                        (item as CategoryForm).DialogResult = true;
                        (item as CategoryForm).Close();

                        break;
                    }
                }

                Loading = false;
                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Fetches the categories and their subgroups for TournamentId on a worker thread. The
        /// completion handler runs on the UI thread and either sorts the result into Categories or
        /// shows the stored exception's message.
        /// </summary>
        private void LoadCategories()
        {
            Loading = true;

            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

            worker.DoWork += (object o, DoWorkEventArgs ea) =>
            {
                try
                {
                    ea.Result = TournamentService.GetCategoriesWithSubGroups(TournamentId);
                }
                catch (Exception e)
                {
                    // The exception is stored as the result, so the completion handler shows it.
                    System.Console.WriteLine(e.Message);
                    ea.Result = e;
                }
            };

            worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) =>
            {
                // Any result that is not a sequence counts as a failure. A result that is neither
                // a sequence nor an Exception sets a null message.
                if (ea.Result is IEnumerable<TournamentCategory>)
                {
                    Loading = false;
                    try
                    {
                        // Sorted by age, weight, gender and name. Assigning Categories then
                        // selects the first one and fills SubGroups, and the finally disposes the
                        // worker even if that chain throws.
                        Categories = new ObservableCollection<TournamentCategory>(((IEnumerable<TournamentCategory>)ea.Result).OrderBy(c => c.MinAge).ThenBy(s => s.MinWeight).ThenBy(s => s.Gender).ThenBy(s => s.Name));
                    }
                    finally
                    {
                        worker.Dispose();
                    }
                }
                else
                {
                    Loading = false;
                    ErrorMessage = (ea.Result as Exception)?.Message;
                    ShowErrorMessage = true;
                    worker.Dispose();
                }
            };

            worker.RunWorkerAsync();
        }
    }
}
