/*
 * Backs the team edit form: the Save command checks that the team has a name and a short name,
 * saves it on a background thread and, on success, swaps in the saved team and closes the open
 * TeamForm dialog. ShowErrorMessage and ErrorMessage report a failed check or save, and Loading is
 * true while the save runs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel;
using System.Windows;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using TournamentAssistant.App.Pages.Popups;

namespace TournamentAssistant.App.ViewModel
{
    public class TeamFormViewModel : ViewModelBase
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
        private Team _team;
        public Team Team
        {
            get { return _team; }
            set
            {
                _team = value;
                RaisePropertyChanged(() => Team);
            }
        }
        public RelayCommand SaveCommand { get; private set; }

        public TeamFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;
            // The command is always enabled; validation runs inside SaveCommandExecute, which
            // shows a message when it fails.
            SaveCommand = new RelayCommand(SaveCommandExecute, () => true);
        }

        /// <summary>
        /// True only when Team is non-null and both Name and ShortName are non-empty; a null Team
        /// gives false through the null-conditional operators.
        /// </summary>
        private bool CanExecute()
        {
            //run all validations and checks here
            return !string.IsNullOrEmpty(_team?.Name)
                    && !string.IsNullOrEmpty(_team?.ShortName);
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
                    //заменяем кавычки
                    Team.Name = Team.Name.Replace("<", "\"").Replace(">", "\"");
                    // Each angle bracket becomes a double quote in the bound Team itself before it
                    // is sent, so <Dynamo> is saved as "Dynamo".
                    Team.ShortName = Team.ShortName.Replace("<", "\"").Replace(">", "\"");

                    // Any exception, including one from the replacements above, is returned as the
                    // result rather than thrown.
                    ea.Result = TournamentService.AddUpdateTournamentTeam(Team);
                }
                catch (Exception ex)
                {
                    ea.Result = ex;
                }
            };
            worker.RunWorkerCompleted += (o, ea) =>
            {
                // Anything that is not a Team, an exception or null, is treated as a failed save
                // and shows the generic message.
                var newTeam = ea.Result as Team;
                if (newTeam != null)
                {
                    Team = newTeam;
                    // Only the first open TeamForm gets a true DialogResult and is closed; WPF
                    // allows setting DialogResult only on a window opened with ShowDialog.
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w is TeamForm)
                        {
                            (w as TeamForm).DialogResult = true;
                            (w as TeamForm).Close();
                            break;
                        }
                    }
                }
                else
                {
                    ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                }
                // Cleared on both the success and the failure path.
                Loading = false;
                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }
    }
}
