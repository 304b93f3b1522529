/*
 * Re-downloads a tournament from the web API and applies the selected parts of it to local data,
 * with busy and error state for the form. SaveCommand starts a BackgroundWorker whose DoWork
 * fetches the tournament through SendUpdateRequest, passes the five Update flags to
 * ImportService.UpdateTournament, and stores either the tournament or the caught exception in the
 * worker's Result. OnSaveCompleted reads that Result to close the form or show an error, and
 * clears Loading. TournamentId must be set before saving, because the request uses _tournamentId.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.Auth;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class TournamentUpdateFormViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Read once in the constructor from the "webApiEndPoint" app setting, and prefixed to the
        /// import route in SendUpdateRequest.
        /// </summary>
        private readonly string _baseEndPointAddress;
        private Tournament _tournament;
        private Guid _tournamentId;
        private bool _loading;
        private bool _showErrorMessage;
        private string _errorMessage;
        private string _progressMessage;
        private bool _updateCommonInfo;
        private bool _updateCategories;
        private bool _updateJury;
        private bool _updateCommands;
        private bool _updateReasons;
        private bool _importExisting;

        #endregion

        #region Properties

        public Tournament Tournament
        {
            get => _tournament;
            set
            {
                _tournament = value;
                RaisePropertyChanged(() => Tournament);
            }
        }

        public Guid TournamentId
        {
            get => _tournamentId;
            set
            {
                _tournamentId = value;
                // Writes the backing field rather than the Tournament property, so only the
                // TournamentId change notification is raised here.
                _tournament = TournamentService.GetTournament(_tournamentId);
                RaisePropertyChanged(() => TournamentId);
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

        public bool ShowErrorMessage
        {
            get => _showErrorMessage;
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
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

        public string ProgressMessage
        {
            get => _progressMessage;
            set
            {
                _progressMessage = value;
                RaisePropertyChanged(() => ProgressMessage);
            }
        }

        public bool UpdateCommonInfo
        {
            get => _updateCommonInfo;
            set
            {
                _updateCommonInfo = value;
                RaisePropertyChanged(() => UpdateCommonInfo);
            }
        }

        public bool UpdateCategories
        {
            get => _updateCategories;
            set
            {
                _updateCategories = value;
                RaisePropertyChanged(() => UpdateCategories);
            }
        }

        public bool UpdateJury
        {
            get => _updateJury;
            set
            {
                _updateJury = value;
                RaisePropertyChanged(() => UpdateJury);
            }
        }

        public bool UpdateCommands
        {
            get => _updateCommands;
            set
            {
                _updateCommands = value;
                RaisePropertyChanged(() => UpdateCommands);
            }
        }

        public bool UpdateReasons
        {
            get => _updateReasons;
            set
            {
                _updateReasons = value;
                RaisePropertyChanged(() => UpdateReasons);
            }
        }

        public bool ImportExisting
        {
            get => _importExisting;
            set
            {
                _importExisting = value;
                RaisePropertyChanged(() => ImportExisting);
            }
        }

        #endregion

        #region Commands

        public RelayCommand SaveCommand { get; private set; }

        #endregion

        #region Constructor

        public TournamentUpdateFormViewModel()
        {
            _baseEndPointAddress = ConfigurationManager.AppSettings["webApiEndPoint"];

            // All five update flags start true, so the save command is enabled when the form
            // opens; ImportExisting keeps its default of false.
            ShowErrorMessage = false;
            Loading = false;
            UpdateCategories = true;
            UpdateCommands = true;
            UpdateCommonInfo = true;
            UpdateJury = true;
            UpdateReasons = true;
            ProgressMessage = string.Empty;

            SaveCommand = new RelayCommand(SaveCommandExecute, CanExecute);
        }

        #endregion

        #region Commands

        private bool CanExecute()
        {
            // Save is allowed while at least one part is selected; with all five flags false there
            // is nothing to update.
            return UpdateCategories || UpdateCommonInfo || UpdateJury || UpdateReasons || UpdateCommands;
        }

        private void SaveCommandExecute()
        {
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;

            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                // DoWork runs on a thread-pool thread. ProgressChanged and RunWorkerCompleted come
                // back on the starting thread's synchronization context, which is why the UI-bound
                // properties and the window can be changed in those handlers.
                worker.DoWork += (o, ea) => TryUpdateTournament((BackgroundWorker)o, ea);
                // A report with a null UserState clears the message instead of showing nothing
                // stale.
                worker.ProgressChanged += (o, ea) => ProgressMessage = ea.UserState?.ToString() ?? string.Empty;
                worker.RunWorkerCompleted += (o, ea) => OnSaveCompleted(ea);
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Every exception is caught and stored as the Result, so RunWorkerCompleted's Error stays
        /// null and OnSaveCompleted tells success from failure only by the Result's type. The
        /// Update flags are read here on the worker thread.
        /// </summary>
        private void TryUpdateTournament(BackgroundWorker worker, DoWorkEventArgs eventArgs)
        {
            try
            {
                var refreshedTournament = SendUpdateRequest(_baseEndPointAddress, _tournamentId);
                // Deserialization yields null when the response body is the JSON literal null;
                // throwing sends that case through the same error display as other failures.
                if (refreshedTournament == null)
                {
                    throw new InvalidOperationException("Сервер не вернул данные турнира.");
                }

                // Result is set only after the import returns, so an import failure is reported
                // like a download failure.
                ImportService.UpdateTournament(refreshedTournament, UpdateCommonInfo, UpdateCategories, UpdateCommands, UpdateJury, UpdateReasons);

                eventArgs.Result = refreshedTournament;
            }
            catch (Exception exception)
            {
                eventArgs.Result = exception;
            }
        }

        private void OnSaveCompleted(RunWorkerCompletedEventArgs eventArgs)
        {
            // A Tournament result means both the download and the import succeeded.
            if (eventArgs.Result is Tournament)
            {
                // Only the first open TournamentUpdateForm is closed, with DialogResult true so
                // whoever showed it can detect success.
                foreach (var w in Application.Current.Windows.OfType<TournamentUpdateForm>().Take(1))
                {
                    w.DialogResult = true;
                    w.Close();
                }
            }
            else
            {
                var result = eventArgs.Result as Exception;
                if (result != null)
                {
                    switch (result)
                    {
                        // Network failures, including the WebException that WebClient raises for
                        // an unsuccessful HTTP status, get a network-error prefix; any other
                        // exception shows its bare message.
                        case WebException _:
                            ErrorMessage = "Ошибка сети: " + result.Message;
                            ShowErrorMessage = true;
                            break;
                        default:
                            ErrorMessage = result.Message;
                            ShowErrorMessage = true;
                            break;
                    }
                }
                else
                {
                    // Fallback for a Result that is neither a tournament nor an exception.
                    ErrorMessage = "Не удалось обновить турнир!";
                    ShowErrorMessage = true;
                }
            }

            // Reached on every branch, so the busy indicator is always cleared after completion.
            Loading = false;
        }

        /// <summary>
        /// Also downloads a new tournament for TournamentsViewModel.
        /// </summary>
        internal static Tournament SendUpdateRequest(string baseEndPointAddress, Guid tournamentId)
        {
            // The signed-in user is read from application-wide properties; if none is stored, both
            // parts of the Authorization header below are empty.
            var user = Application.Current.Properties["AuthorizedUser"] as AuthorizedUser;
            using (var webClient = new WebClient())
            {
                webClient.Headers.Set("Accept", "application/json");
                webClient.Headers.Set("Content-Type", "application/json; charset=utf-8");
                // Header value is the token type and access token joined by a space, e.g. "Bearer
                // abc123".
                webClient.Headers.Set("Authorization", $"{user?.TokenType} {user?.AccessToken}");

                var response = webClient.DownloadString($"{baseEndPointAddress}/api/v1/account/import/{tournamentId}");
                // The JSON body is mapped straight onto Tournament; the caller handles a null
                // result.
                return JsonConvert.DeserializeObject<Tournament>(response);
            }
        }

        #endregion
    }
}
