/*
 * Shows the judge titles of the tournament whose id is stored in Application.Current.Properties,
 * sorted by Order, and lets the user add, edit and delete them through modal popups. The
 * constructor and ReloadViewModel load the tournament from TournamentService and assign a fresh
 * collection to JudgeTitles. That setter picks the first title as SelectedTitle and recomputes
 * NoRecordsFound. Add and edit work on a detached JudgeTitle inside the popup and merge it into
 * the list only when the dialog returns true. Delete asks for confirmation and removes the title
 * locally only after the service reports success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Runtime.CompilerServices;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using TournamentAssistant.App.Pages.Popups;

namespace TournamentAssistant.App.ViewModel
{
    //--------------------------------------------------------------------------
    public class JudgeTitlesViewModel : ViewModelBase, IViewModel
    {
        private DateTime _tournamentDate;
        /// <summary>
        /// Loaded from TournamentService: its Id is stamped on new titles, and its JudgeTitles fill
        /// the list on load and reload.
        /// </summary>
        private Tournament _tournament;
        private bool _isBusy;
        private bool _noRecordsFound;

        private ObservableCollection<JudgeTitle> _judgeTitles;
        private JudgeTitle _selectedTitle;

        private string _helpMessage;

        //--------------------------------------------------------------------------
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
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

        //--------------------------------------------------------------------------
        public ObservableCollection<JudgeTitle> JudgeTitles
        {
            get { return _judgeTitles; }
            set
            {
                _judgeTitles = value;
                RaisePropertyChanged(() => JudgeTitles);
                // A new non-empty collection resets the selection to its first item, and an empty
                // one sets it to null. Assigning null leaves the previous selection unchanged.
                if (_judgeTitles != null)
                {
                    SelectedTitle = _judgeTitles.FirstOrDefault();
                }
                // Null and empty both count as "no records", so views bound to this flag treat
                // them the same.
                NoRecordsFound = _judgeTitles == null || !_judgeTitles.Any();
            }
        }

        public JudgeTitle SelectedTitle
        {
            get { return _selectedTitle; }
            set
            {
                _selectedTitle = value;
                RaisePropertyChanged(() => SelectedTitle);
            }
        }

        //--------------------------------------------------------------------------
        public string HelpMessage
        {
            get { return _helpMessage; }
            set
            {
                _helpMessage = value;
                RaisePropertyChanged(() => HelpMessage);
            }
        }

        //--------------------------------------------------------------------------
        public RelayCommand ReloadCommand { get; private set; }
        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand AddCommand { get; private set; }
        public RelayCommand EditCommand { get; private set; }

        //--------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the JudgeTitlesViewModel class.
        /// </summary>
        public JudgeTitlesViewModel()
        {
            // Both keys must already be present in Application.Current.Properties. The unboxing
            // casts throw if a key is missing or holds another type.
            _tournamentDate = (DateTime)Application.Current.Properties["TournamentDate"];
            var tournamentId = (Guid) Application.Current.Properties["TournamentId"];

            _tournament = TournamentService.GetTournamentWithStaff(tournamentId);

            // Sorted by Order ascending, so the setter selects the title with the lowest Order.
            JudgeTitles = new ObservableCollection<JudgeTitle>(_tournament.JudgeTitles.OrderBy(s => s.Order));

            // create commands
            ReloadCommand = new RelayCommand(ReloadCommandExecute, () => true);
            AddCommand = new RelayCommand(AddCommandExecute, () => true);
            // CanExecute lambdas are re-evaluated by the command infrastructure, so Edit becomes
            // available as soon as a title is selected.
            EditCommand = new RelayCommand(EditCommandExecute, () => SelectedTitle != null);
            // Delete is allowed only when Order lies strictly between 0 and 10000. For example,
            // Order 5 can be deleted, while Order 0 or Order 10000 cannot.
            DeleteCommand = new RelayCommand(DeleteCommandExecute, () => SelectedTitle != null && SelectedTitle.Order > 0 && SelectedTitle.Order < 10000);
        }

        /// <summary>
        /// Re-reads the tournament and replaces the whole list, so any local list contents are
        /// dropped and the selection returns to the first title.
        /// </summary>
        public void ReloadViewModel()
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            _tournament = TournamentService.GetTournamentWithExtraInfo(tournamentId);

            JudgeTitles = new ObservableCollection<JudgeTitle>(_tournament.JudgeTitles.OrderBy(s => s.Order));
        }

        //--------------------------------------------------------------------------
        private void ReloadCommandExecute()
        {
            ReloadViewModel();
        }

        //--------------------------------------------------------------------------
        private void AddCommandExecute()
        {
            // The default Order is one past the current maximum: orders 1, 2 and 7 give 8, and an
            // empty list starts at 1.
            var newOrder = JudgeTitles.Count > 0 ? JudgeTitles.Max(t => t.Order) + 1 : 1;
            var form = new JuryTitleForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new JuryTitleFormViewModel { JudgeTitle = new JudgeTitle { TournamentId = _tournament.Id, Order = newOrder} }
            };

            // process form
            if (form.ShowDialog() == true)
            {
                // The popup's view model still holds the title it filled in. It is appended at the
                // end without re-sorting.
                var newTitle = ((JuryTitleFormViewModel)form.DataContext).JudgeTitle;

                // Creates a collection if there is none; the setter's side effects run on this
                // empty collection before the add.
                if (JudgeTitles == null)
                    JudgeTitles = new ObservableCollection<JudgeTitle>();
                JudgeTitles.Add(newTitle);

                // select new one
                SelectedTitle = newTitle;
                NoRecordsFound = false;
            }
        }
        //--------------------------------------------------------------------------
        private void EditCommandExecute()
        {
            var form = new JuryTitleForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new JuryTitleFormViewModel { JudgeTitle = (JudgeTitle)SelectedTitle.Clone() }
            };
            // process form
            if (form.ShowDialog() == true)
            {
                // Fields are copied back onto the existing instance rather than replacing it, so
                // the object held in the list keeps its identity.
                var updatedTitle = ((JuryTitleFormViewModel)form.DataContext).JudgeTitle;

                // refresh selected item
                SelectedTitle.Name = updatedTitle.Name;
                SelectedTitle.ShortName = updatedTitle.ShortName;   
                SelectedTitle.Code = updatedTitle.Code;
                SelectedTitle.Required = updatedTitle.Required;
                SelectedTitle.Order = updatedTitle.Order;

                // Rebuilt sorted by Order because the edit may have changed Order. Assigning null
                // first means bound views see the property become null before they receive the new
                // collection. The edited title is then reselected by Id; SingleOrDefault throws if
                // two titles share that Id.
                var titleList = JudgeTitles.ToList();
                JudgeTitles = null;
                JudgeTitles = new ObservableCollection<JudgeTitle>(titleList.OrderBy(r => r.Order));

                // select edited one
                SelectedTitle = JudgeTitles.SingleOrDefault(t => t.Id == updatedTitle.Id);
            }
        }

        //--------------------------------------------------------------------------
        private void DeleteCommandExecute()
        {
            var form = new Confirmation
            {
                Owner = Application.Current.MainWindow,
                DataContext = new ConfirmationViewModel { Question = "Вы собираетесь удалить позицию", Description = SelectedTitle?.Name, ExtraInfo = "будут сброшены ранее сделанные назначения на данную позицию" }
            };

            // process form
            if (form.ShowDialog() == true)
            {
                // The title is removed locally only if the service returns true. On false, the
                // list and selection stay as they were.
                if (TournamentService.DeleteJudgeTitle(SelectedTitle.Id))
                {
                    JudgeTitles.Remove(SelectedTitle);
                    // Selection moves to the first remaining title, or to null when none remain,
                    // which disables Edit and Delete.
                    SelectedTitle = JudgeTitles.FirstOrDefault();
                    NoRecordsFound = JudgeTitles.Count == 0;
                }
            }
        }
    }
}
