/*
 * Exports the current tournament's participant results to a web API on a background thread and
 * reports the outcome in a dialog. The constructor reads the tournament id from application
 * properties and the endpoint from configuration, and ReloadViewModel refreshes the signed-in
 * user. ExportCommand sets the busy state and starts a BackgroundWorker. Its work step loads
 * people from ReportService, sends a progress message, then posts them as JSON. The site's boolean
 * answer, or the exception text, becomes the worker result that OnExportCompleted turns into a
 * message box before clearing the busy state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Newtonsoft.Json;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.Auth;
using TournamentAssistant.Core.Reporting.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class ExportViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// Read from the webApiEndPoint app setting; SendExportRequest appends the export route to
        /// it.
        /// </summary>
        private readonly string _baseEndPointAddress;
        /// <summary>
        /// Unboxed from application-wide properties, so construction throws if the TournamentId
        /// entry is missing or is not a Guid.
        /// </summary>
        private Guid _tournamentId;
        private bool _unAuthorized;
        private string _loadingMessage;
        private bool _isBusy;

        #region Properties

        public AuthorizedUser AuthorizedUser { get; private set; }

        public bool UnAuthorized
        {
            get => _unAuthorized;
            set
            {
                _unAuthorized = value; 
                RaisePropertyChanged(() => UnAuthorized);
            }
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set
            {
                _loadingMessage = value;
                RaisePropertyChanged(() => LoadingMessage);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        #endregion

        #region Commands

        public RelayCommand ExportCommand { get; private set; }

        #endregion

        #region Constructor

        public ExportViewModel()
        {
            _tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            // Starts out unauthorized until ReloadViewModel finds a user in the application
            // properties.
            UnAuthorized = true;
            AuthorizedUser = null;

            _baseEndPointAddress = ConfigurationManager.AppSettings["webApiEndPoint"];

            // CanExecute always returns true, so IsBusy does not disable this command.
            ExportCommand = new RelayCommand(ExportCommandExecute, () => true);
        }

        #endregion

        #region Public

        /// <summary>
        /// Загрузка данных об авторизованном пользователе
        /// </summary>
        public void ReloadViewModel()
        {
            // The as-cast gives null when the entry is missing or has another type, which sets
            // UnAuthorized to true.
            AuthorizedUser = Application.Current.Properties["AuthorizedUser"] as AuthorizedUser;
            UnAuthorized = AuthorizedUser == null;
        }
        #endregion

        #region Delegates

        /// <summary>
        /// Делегат для экспорта результата
        /// </summary>
        private void ExportCommandExecute()
        {
            IsBusy = true;
            LoadingMessage = "Сбор данных для экспорта результатов турнира ...";

            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                // DoWork runs off the UI thread; the sender is cast back so TryTournamentExport
                // can report progress through it.
                worker.DoWork += (o, ea) => { TryTournamentExport((BackgroundWorker)o, ea); };
                // Progress text travels in UserState; a null state clears the message instead of
                // showing "null".
                worker.ProgressChanged += (o, ea) => { LoadingMessage = ea.UserState?.ToString() ?? string.Empty; };
                worker.RunWorkerCompleted += (o, ea) => { OnExportCompleted(ea); };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Exceptions are caught and stored as their message text, so the completed handler sees
        /// either a bool or a string rather than an Error.
        /// </summary>
        private void TryTournamentExport(BackgroundWorker worker, DoWorkEventArgs eventArgs)
        {
            try
            {
                // ToList runs the query here, before the progress message, so a failing load skips
                // the send.
                var people = ReportService.GetTournamentPeople(_tournamentId, "ru").ToList();
                // The 50 percent value is ignored by the handler, which only shows the UserState
                // text.
                worker.ReportProgress(50, "Отправка результатов турнира на сайт ...");
                eventArgs.Result = SendExportRequest(people);
            }
            catch (Exception ex)
            {
                eventArgs.Result = ex.Message;
            }
        }

        private void OnExportCompleted(RunWorkerCompletedEventArgs eventArgs)
        {
            // TryTournamentExport stores the site's answer (a bool) or the error text. Busy state
            // is cleared in every case.
            if (eventArgs.Result is Tournament tournament)
            {
                tournament.State = TournamentState.Stage1;
                OpenExportedTournament(tournament);
            }
            else if (eventArgs.Result is bool exported)
            {
                ModernDialog.ShowMessage(exported ? "Результаты турнира отправлены на сайт" : "Сайт не принял результаты турнира", "Экспорт результатов", MessageBoxButton.OK);
            }
            else
            {
                // A null result shows an empty-text dialog because of the null-conditional call.
                ModernDialog.ShowMessage(eventArgs.Result?.ToString(), "ОШИБКА", MessageBoxButton.OK);
            }
            LoadingMessage = string.Empty;
            IsBusy = false;
        }

        private bool SendExportRequest(IEnumerable<TournamentPeopleModel> people)
        {
            // The token is re-read at send time rather than taken from AuthorizedUser. With no
            // user, the header becomes a single space. With TokenType "Bearer" and AccessToken
            // "abc", it becomes "Bearer abc".
            var authorizedUser = Application.Current.Properties["AuthorizedUser"] as AuthorizedUser;

            var url = _baseEndPointAddress + "/api/v1/account/export";

            var exportModel = new TournamentResultModel
            {
                TournamentId = _tournamentId,
                People = people.ToList()
            };

            using (var webClient = new WebClient())
            {
                var json = JsonConvert.SerializeObject(exportModel);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                webClient.Headers.Set(HttpRequestHeader.Authorization, authorizedUser?.TokenType + " " + authorizedUser?.AccessToken);
                webClient.Encoding = Encoding.UTF8;

                // UploadString throws on a failed HTTP status. TryTournamentExport catches that
                // and shows the exception message.
                var result = webClient.UploadString(new Uri(url), "POST", json);
                // The response body must be a JSON boolean such as true. Any other body throws,
                // and that error is also shown as a message.
                return JsonConvert.DeserializeObject<bool>(result);
            }
        }

        private void OpenExportedTournament(Tournament model)
        {
            
        }

        #endregion
    }
}
