/*
 * Lists the staff members of the tournament whose id is stored in Application.Current.Properties
 * and lets the user add, edit and delete them through modal JuryForm and Confirmation popups. The
 * constructor and ReloadViewModel load the tournament with
 * TournamentService.GetTournamentWithExtraInfo and assign a new collection to TournamentStaffList.
 * That setter selects the first member and recomputes NoRecordsFound. Add and edit pass the
 * tournament's JudgeTitles to the form and merge the result into the list only when the dialog
 * returns true. Delete removes a member locally only after the service reports success.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    //--------------------------------------------------------------------------
    public class JuryListViewModel : ViewModelBase, IViewModel
    {
        private DateTime _tournamentDate;
        /// <summary>
        /// Its State decides whether Edit and Delete are enabled, and its Id and JudgeTitles are
        /// passed to every JuryForm.
        /// </summary>
        private Tournament _tournament;
        private bool _isBusy;
        private bool _noRecordsFound;

        private ObservableCollection<TournamentStaff> _tournamentStaffList;
        private TournamentStaff _selectedStaff;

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
        public ObservableCollection<TournamentStaff> TournamentStaffList
        {
            get { return _tournamentStaffList; }
            set
            {
                _tournamentStaffList = value;
                RaisePropertyChanged(() => TournamentStaffList);
                // A new non-empty collection resets the selection to its first member, and an
                // empty one sets it to null. A null collection leaves the previous selection in
                // place.
                if (_tournamentStaffList != null)
                {
                    SelectedStaff = _tournamentStaffList.FirstOrDefault();
                }
                // Null and empty both count as "no records" for views bound to this flag.
                NoRecordsFound = _tournamentStaffList == null || !_tournamentStaffList.Any();
            }
        }

        public TournamentStaff SelectedStaff
        {
            get { return _selectedStaff; }
            set
            {
                _selectedStaff = value;
                RaisePropertyChanged(() => SelectedStaff);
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

        // there is a selected staff member
        public bool IsActive => SelectedStaff != null;

        //--------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the JuryListViewModel class.
        /// </summary>
        public JuryListViewModel()
        {
            // Both keys must already be set in Application.Current.Properties, or the unboxing
            // casts throw.
            _tournamentDate = (DateTime)Application.Current.Properties["TournamentDate"];
            var tournamentId = (Guid) Application.Current.Properties["TournamentId"];

            _tournament = TournamentService.GetTournamentWithExtraInfo(tournamentId);

            // Staff are shown in the order the service returns them. Only an edit re-sorts the
            // list by MainRoleOrder.
            TournamentStaffList = new ObservableCollection<TournamentStaff>(_tournament.Staff);

            // create commands
            ReloadCommand = new RelayCommand(ReloadCommandExecute, () => true);
            AddCommand = new RelayCommand(AddCommandExecute, () => true);
            // Editing and deleting are blocked once the tournament is in Stage3, and whenever no
            // member is selected. Adding stays available in every state.
            EditCommand = new RelayCommand(EditCommandExecute, () => _tournament.State != TournamentState.Stage3 && SelectedStaff != null);
            DeleteCommand = new RelayCommand(DeleteCommandExecute, () => _tournament.State != TournamentState.Stage3 && SelectedStaff != null);
        }

        /// <summary>
        /// Reloads the tournament, which also refreshes the State used by the Edit and Delete
        /// guards, and replaces the list so the selection returns to the first member.
        /// </summary>
        public void ReloadViewModel()
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            _tournament = TournamentService.GetTournamentWithExtraInfo(tournamentId);

            TournamentStaffList = new ObservableCollection<TournamentStaff>(_tournament.Staff);
        }

        //--------------------------------------------------------------------------
        private void ReloadCommandExecute()
        {
            ReloadViewModel();
        }

        //--------------------------------------------------------------------------
        private void AddCommandExecute()
        {
            // The form receives the tournament's JudgeTitles to choose roles from, and a new
            // TournamentStaff that carries only the tournament id.
            var form = new JuryForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new JuryFormViewModel
                {
                    TournamentId = _tournament.Id, 
                    Titles = _tournament.JudgeTitles,
                    Model = new TournamentStaff { TournamenId = _tournament.Id }
                }
            };
            // process form
            if (form.ShowDialog() == true)
            {
                // Runs only on a true dialog result, so a cancelled form adds nothing.
                var newJury = (form.DataContext as JuryFormViewModel).Model;

                if (TournamentStaffList == null)
                    TournamentStaffList = new ObservableCollection<TournamentStaff>();
                // The new member goes at the end without sorting. It is then reselected by Id, and
                // NoRecordsFound becomes false because the list now holds at least one member.
                TournamentStaffList.Add(newJury);

                // select new one
                SelectedStaff = TournamentStaffList.SingleOrDefault(t => t.Id == newJury.Id);

                // update empty list flag
                NoRecordsFound = TournamentStaffList.Count == 0;
            }
        }

        //--------------------------------------------------------------------------
        private void EditCommandExecute()
        {
            var form = new JuryForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new JuryFormViewModel { TournamentId = _tournament.Id, 
                    Titles = _tournament.JudgeTitles,
                    Model = (TournamentStaff)SelectedStaff.Clone()
                }
            };
            // process form
            if (form.ShowDialog() == true)
            {
                // Listed fields are copied onto the existing instance, so the object already in
                // the list is updated in place rather than replaced.
                var updatedJury = (form.DataContext as JuryFormViewModel).Model;

                // refresh selected item
                SelectedStaff.LastName = updatedJury.LastName;
                SelectedStaff.FirstName = updatedJury.FirstName;
                SelectedStaff.MiddleName = updatedJury.MiddleName;
                SelectedStaff.ExtraInfo = updatedJury.ExtraInfo;
                SelectedStaff.City = updatedJury.City;
                SelectedStaff.IsOnWeighing = updatedJury.IsOnWeighing;
                SelectedStaff.Roles = updatedJury.Roles;
                

                var juryList = TournamentStaffList.ToList();
                // Re-sorted by MainRoleOrder because changed roles can move the member. The setter
                // first selects the list's first member, and then the edited one is reselected by
                // Id. SingleOrDefault throws if two members share that Id.
                TournamentStaffList = new ObservableCollection<TournamentStaff>(juryList.OrderBy(r => r.MainRoleOrder));

                // select edited one
                SelectedStaff = TournamentStaffList.SingleOrDefault(t => t.Id == updatedJury.Id);

                // update empty list flag
                NoRecordsFound = TournamentStaffList.Count == 0;
            }
        }

        //--------------------------------------------------------------------------
        private void DeleteCommandExecute()
        {
            var form = new Confirmation
            {
                Owner = Application.Current.MainWindow,
                DataContext = new ConfirmationViewModel { Question = "Вы собираетесь удалить представителя судейской коллегии", Description = SelectedStaff?.ShortName, ExtraInfo = string.Empty }
            };

            // process form
            if (form.ShowDialog() == true)
            {
                // The member is removed from the list only when the service returns true. A false
                // result leaves the list and selection unchanged.
                if (TournamentService.DeleteJury(SelectedStaff.Id))
                {
                    TournamentStaffList.Remove(SelectedStaff);
                    // Selection falls back to the first remaining member, or to null, which
                    // disables Edit and Delete.
                    SelectedStaff = TournamentStaffList.FirstOrDefault();

                    NoRecordsFound = TournamentStaffList.Count == 0;
                }
            }
        }
    }
}
