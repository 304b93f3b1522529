/*
 * Backs the team member edit form and keeps four check-box flags in step with the member's
 * Statuses list: setting a flag adds or removes its status, and assigning a member resets the
 * flags from its list. The Save command checks the name fields and that at least one status is
 * chosen, saves on a background thread, and on success swaps in the saved member and closes the
 * open TeamMemberForm dialog. TeamMember and its Statuses must be non-null before a member is
 * assigned or a flag is set, because both paths read the list.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using TournamentAssistant.App.Pages.Popups;

namespace TournamentAssistant.App.ViewModel
{
    public class TeamMemberFormViewModel : ViewModelBase
    {
        private bool _showErrorMessage;
        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }
        private bool _loading;
        public bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }
        private TeamRepresentitive _teammMember;
        public TeamRepresentitive TeamMember
        {
            get { return _teammMember; }
            set
            {
                _teammMember = value;
                // Flags are synced before the change notification, so bindings read the new member
                // together with flags that already match its Statuses.
                SyncStatuses();
                RaisePropertyChanged(() => TeamMember);
            }
        }

        private bool _isCoach;
        public bool IsCoach
        {
            get
            {
                return _isCoach;
            }
            set
            {
                _isCoach = value;
                // Each flag maps to one status: IsCoach to Coach, IsJury to Judge, IsDoctor to
                // Doctor and IsPress to Reporter.
                UpdateMemberStatuses(_isCoach, MemberStatus.Coach);
                RaisePropertyChanged(() => IsCoach);
            }
        }

        private bool _isJury;

        public bool IsJury
        {
            get
            {
                return _isJury;
            }
            set
            {
                _isJury = value;
                UpdateMemberStatuses(_isJury, MemberStatus.Judge);
                RaisePropertyChanged(() => IsJury);
            }
        }


        private bool _isDoctor;

        public bool IsDoctor
        {
            get
            {
                return _isDoctor;
            }
            set
            {
                _isDoctor = value;
                UpdateMemberStatuses(_isDoctor, MemberStatus.Doctor);
                RaisePropertyChanged(() => IsDoctor);
            }
        }



        private bool _isPress;

        public bool IsPress
        {
            get
            {
                return _isPress;
            }
            set
            {
                _isPress = value;
                UpdateMemberStatuses(_isPress, MemberStatus.Reporter);
                RaisePropertyChanged(() => IsPress);
            }
        }

        public RelayCommand SaveCommand { get; private set; }

        public TeamMemberFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;
            SaveCommand = new RelayCommand(SaveCommandExecute, () => true);
        }

        /// <summary>
        /// A null Statuses list makes the comparison with 0 false, so it fails the check just as an
        /// empty list does.
        /// </summary>
        private bool CanExecute()
        {
            //run all validations and checks here
            return _teammMember != null
                    && !string.IsNullOrEmpty(_teammMember.LastName)
                    && !string.IsNullOrEmpty(_teammMember.FirstName)
                    && _teammMember.Statuses?.Count > 0;
        }

        private void SaveCommandExecute()
        {
            if (!CanExecute())
            {
                ShowErrorMessage = true;
                ErrorMessage = "Не заполнены все обязательные поля на форме";
                return;
            }
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;
            var worker = new BackgroundWorker();
            worker.DoWork += (o, ea) =>
            {

                try
                {
                    // Sends the same TeamMember object the form edits; any exception is returned
                    // as the result rather than thrown.
                    ea.Result = TournamentService.AddUpdateTeamMember(TeamMember);
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };
            worker.RunWorkerCompleted += (o, ea) =>
            {
                // Anything other than a TeamRepresentitive, an exception or null, counts as a
                // failed save.
                var newMember = ea.Result as TeamRepresentitive;
                if (newMember != null)
                {
                    // Assigning the saved member runs SyncStatuses again, so the flags follow the
                    // statuses of the returned object.
                    TeamMember = newMember;
                    // Only the first open TeamMemberForm gets a true DialogResult and is closed.
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w is TeamMemberForm)
                        {
                            (w as TeamMemberForm).DialogResult = true;
                            (w as TeamMemberForm).Close();
                            break;
                        }
                    }
                }
                else
                {
                    ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                }
                Loading = false;
                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Adds the status when the flag is true and removes it when false; the Contains checks
        /// stop a flag from adding a second copy, and Remove drops only the first match if the list
        /// already held duplicates.
        /// </summary>
        private void UpdateMemberStatuses(bool propValue, MemberStatus status)
        {
            if (propValue)
            {
                if (!TeamMember.Statuses.Contains(status))
                    TeamMember.Statuses.Add(status);
            }
            else
            {
                if (TeamMember.Statuses.Contains(status))
                    TeamMember.Statuses.Remove(status);
            }
        }

        //заново раставить булевские свойства для статусов
        private void SyncStatuses()
        {
            // A flag left true from a previous member is cleared first; clearing removes nothing,
            // as the status is absent. Setting a flag adds its status again through
            // UpdateMemberStatuses, which is a no-op because the status is already present.
            if (!TeamMember.Statuses.Contains(MemberStatus.Coach)) IsCoach = false;
            if (!TeamMember.Statuses.Contains(MemberStatus.Judge)) IsJury = false;
            if (!TeamMember.Statuses.Contains(MemberStatus.Doctor)) IsDoctor = false;
            if (!TeamMember.Statuses.Contains(MemberStatus.Reporter)) IsPress = false;
            // Example: for Statuses [Coach, Doctor], IsJury and IsPress are cleared above, then
            // IsCoach and IsDoctor are set true here, and the list stays [Coach, Doctor].
            foreach (var status in TeamMember.Statuses)
            {
                switch (status)
                {
                    case MemberStatus.Coach:
                        IsCoach = true;
                        break;
                    case MemberStatus.Judge:
                        IsJury = true; ;
                        break;
                    case MemberStatus.Doctor:
                        IsDoctor = true; ;
                        break;
                    case MemberStatus.Reporter:
                        IsPress = true; ;
                        break;
                }
            }
        }
    }
}
