/*
 * Edit form for a TerminationReason that saves it in the background and closes its dialog window
 * when the save succeeds. SaveCommand first checks the required fields and shows an error message
 * if they are missing. Otherwise a BackgroundWorker calls
 * TournamentService.AddUpdateTerminationReason. The completion handler either stores the returned
 * instance and closes the TerminationReasonForm with DialogResult true, or shows a failure
 * message. Loading is true only while the save runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class TerminationReasonFormViewModel : ViewModelBase
    {
        private bool _showErrorMessage;
        private bool _loading;
        private string _errorMessage;
        private TerminationReason _terminationReason;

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

        public TerminationReason TerminationReason
        {
            get => _terminationReason;
            set
            {
                _terminationReason = value;
                RaisePropertyChanged(() => TerminationReason);
            }
        }

        /// <summary>
        /// True only when a reason is set and its Order is greater than zero; an Order of 0 or
        /// below disables it.
        /// </summary>
        public bool OrderEnabled => TerminationReason != null && TerminationReason.Order > 0;

        public RelayCommand SaveCommand { get; private set; }

        public TerminationReasonFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;

            // The command is always enabled; validation happens inside SaveCommandExecute, so an
            // incomplete form shows a message instead of a disabled button.
            SaveCommand = new RelayCommand(SaveCommandExecute, () => true);
        }

        /// <summary>
        /// Requires only a non-empty Name; a name made of spaces still passes.
        /// </summary>
        private bool CanExecute()
        {
            return _terminationReason != null && !string.IsNullOrEmpty(_terminationReason.Name);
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
                    ea.Result = TournamentService.AddUpdateTerminationReason(TerminationReason);
                }
                catch (Exception ex)
                {
                    // The exception object is stored as the result; the completion handler's "as"
                    // cast turns it into null, and so into the generic failure message.
                    ea.Result = ex;
                }
            };

            worker.RunWorkerCompleted += (o, ea) =>
            {
                // A null result from the service and a caught exception take the same failure
                // path.
                var terminationReason = ea.Result as TerminationReason;

                if (terminationReason != null)
                {
                    // Replaces the edited object with the one the service returned, so code
                    // reading TerminationReason after the dialog closes sees the saved instance.
                    TerminationReason = terminationReason;

                    // Only the first open TerminationReasonForm is closed; if none is open,
                    // nothing closes and no error is shown.
                    foreach (Window win in Application.Current.Windows)
                    {
                        if (win is TerminationReasonForm)
                        {
                            (win as TerminationReasonForm).DialogResult = true;
                            (win as TerminationReasonForm).Close();
                            break;
                        }
                    }
                }
                else
                {
                    ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                }

                // Reset after both branches, after the window may already have closed.
                Loading = false;

                worker.Dispose();
            };

            worker.RunWorkerAsync();
        }
    }
}
