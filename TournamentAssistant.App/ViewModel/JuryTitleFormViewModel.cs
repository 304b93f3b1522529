/*
 * Backs a dialog for creating or editing a judge title (JudgeTitle). SaveCommand checks that the
 * title has both a name and a short name, then saves it through TournamentService on a background
 * thread. On success it replaces JudgeTitle with the returned object and closes the open
 * JuryTitleForm window with a positive dialog result. Any other outcome shows an error and leaves
 * the dialog open.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class JuryTitleFormViewModel : ViewModelBase
    {
        private bool _showErrorMessage;
        private bool _loading;
        private string _errorMessage;
        private JudgeTitle _judgeTitle;
        
        public bool ShowErrorMessage
        {
            get => _showErrorMessage;
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }
        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }
        public JudgeTitle JudgeTitle
        {
            get => _judgeTitle;
            set
            {
                _judgeTitle = value;
                RaisePropertyChanged(() => JudgeTitle);
            }
        }

        /// <summary>
        /// True only when a title is set and its Order is above zero, so an Order of 0 gives false.
        /// </summary>
        public bool OrderEnabled => JudgeTitle != null && JudgeTitle.Order > 0;

        public RelayCommand SaveCommand { get; private set; }

        public JuryTitleFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;
            // Always executable; the required-field checks run inside SaveCommandExecute instead.
            SaveCommand = new RelayCommand(SaveCommandExecute, () => true, false);
        }

        private bool CanExecute()
        {
            // Both Name and ShortName must be non-empty, and a null title fails.
            return _judgeTitle != null && !string.IsNullOrEmpty(_judgeTitle.Name) && !string.IsNullOrEmpty(_judgeTitle.ShortName);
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
            // Exceptions from the service are captured as the Result rather than escaping the
            // worker.
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    ea.Result = TournamentService.AddUpdateJudgeTitle(JudgeTitle);
                }
                catch (Exception e)
                {
                    ea.Result = e;
                }
            };
            worker.RunWorkerCompleted += (o, ea) =>
            {
                // Only a JudgeTitle result counts as success; an exception or a null result leads
                // to the failure message.
                if (ea.Result is JudgeTitle result)
                {
                    JudgeTitle = result;
                    // Closes only the first JuryTitleForm window, setting DialogResult to true so
                    // the caller can tell the save succeeded.
                    foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                    {
                        if (!(window is JuryTitleForm)) continue;
                        (window as JuryTitleForm).DialogResult = true;
                        (window as JuryTitleForm).Close();
                        break;
                    }
                }
                else
                {
                    ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                }

                // Reached on both branches, ending the busy state.
                Loading = false;
                worker.Dispose();
            };
            worker.RunWorkerAsync();
        }
    }
}
