/*
 * Lists the tournaments in the local database, signs in through the Login window and downloads a
 * tournament by id from the web endpoint named in the app settings. A download runs on a
 * BackgroundWorker, and IsBusy disables the download, update and open commands until
 * OnDownloadCompleted runs. ReloadViewModel rebuilds the list and the signed-in user's name after
 * the constructor, after sign-in, after an update and after each download. Opening a tournament
 * writes its id and start date into Application.Current.Properties, which the other pages read,
 * and shows the menu groups for the tournament's State.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.Auth;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// The first screen: the local tournaments, signing in to the web site, downloading a
    /// tournament by its id, updating the selected one from the site and opening it.
    /// </summary>
    public class TournamentsViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// Read once in the constructor; ConfigurationManager returns null here when the key is
        /// missing from the config file.
        /// </summary>
        private readonly string _baseEndPointAddress;
        private ObservableCollection<Tournament> _tournaments;
        private Tournament _selectedTournament;
        private string _downloadId;
        private string _loggedUser;
        private string _errorMessage;
        /// <summary>
        /// True from the start of a download until OnDownloadCompleted; the download, update and
        /// open commands all test it.
        /// </summary>
        private bool _isBusy;

        #region Properties

        public ObservableCollection<Tournament> Tournaments
        {
            get => _tournaments;
            set
            {
                _tournaments = value;
                RaisePropertyChanged(() => Tournaments);
            }
        }

        public Tournament SelectedTournament
        {
            get => _selectedTournament;
            set
            {
                _selectedTournament = value;
                RaisePropertyChanged(() => SelectedTournament);
            }
        }

        /// <summary>
        /// The id (a Guid) of the tournament to download from the site.
        /// </summary>
        public string DownloadId
        {
            get => _downloadId;
            set
            {
                _downloadId = value;
                RaisePropertyChanged(() => DownloadId);
            }
        }

        public string LoggedUser
        {
            get => _loggedUser;
            set
            {
                _loggedUser = value;
                RaisePropertyChanged(() => LoggedUser);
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

        public RelayCommand LoginCommand { get; private set; }

        public RelayCommand DownloadCommand { get; private set; }

        public RelayCommand UpdateCommand { get; private set; }

        public RelayCommand OpenCommand { get; private set; }

        #endregion

        public TournamentsViewModel()
        {
            _baseEndPointAddress = ConfigurationManager.AppSettings["webApiEndPoint"];

            LoginCommand = new RelayCommand(LoginCommandExecute, () => true);
            // Download is enabled only for text that parses as a Guid: a half-typed id keeps the
            // button off, so DownloadCommandExecute can use Guid.Parse.
            DownloadCommand = new RelayCommand(DownloadCommandExecute, () => !IsBusy && Guid.TryParse(DownloadId, out _));
            UpdateCommand = new RelayCommand(UpdateCommandExecute, () => !IsBusy && SelectedTournament != null);
            OpenCommand = new RelayCommand(OpenCommandExecute, () => !IsBusy && SelectedTournament != null);
        }

        /// <summary>
        /// Reads the local tournaments (null from the service means the database failed) and the
        /// signed-in user.
        /// </summary>
        public void ReloadViewModel()
        {
            var user = Application.Current.Properties["AuthorizedUser"] as AuthorizedUser;
            // Without a signed-in user in the properties, a placeholder text is shown instead of a
            // name.
            LoggedUser = user?.Name ?? "вход не выполнен";

            var tournaments = TournamentService.GetLocalTournaments();
            // Only null counts as a database failure; an empty list shows no error.
            ErrorMessage = tournaments == null ? "Не удалось прочитать турниры из базы данных!" : string.Empty;
            Tournaments = new ObservableCollection<Tournament>(tournaments ?? Enumerable.Empty<Tournament>());
            // Every reload resets the selection to the first tournament; OnDownloadCompleted
            // selects the downloaded one afterwards.
            SelectedTournament = Tournaments.FirstOrDefault();
        }

        #region Delegates

        private void LoginCommandExecute()
        {
            var window = new Login { Owner = Application.Current.MainWindow };
            if (window.ShowDialog() == true)
            {
                ReloadViewModel();
            }
        }

        private void DownloadCommandExecute()
        {
            var tournamentId = Guid.Parse(DownloadId);
            ErrorMessage = string.Empty;
            // Set before the worker starts, so the commands are disabled for the whole download.
            IsBusy = true;

            using (var worker = new BackgroundWorker())
            {
                // Result holds the downloaded Tournament or the exception.
                worker.DoWork += (o, ea) =>
                {
                    try
                    {
                        // Runs on the worker thread; the static request method belongs to the
                        // update form's view model.
                        var tournament = TournamentUpdateFormViewModel.SendUpdateRequest(_baseEndPointAddress, tournamentId);
                        if (tournament == null)
                        {
                            throw new InvalidOperationException("Сервер не вернул данные турнира.");
                        }
                        // A tournament new to the local database gets its weight categories made
                        // once; a repeated download keeps those it has.
                        var isNew = TournamentService.GetTournament(tournament.Id) == null;
                        // isNew must be read before this import, since afterwards the tournament
                        // is in the local database whether or not it was there before.
                        ImportService.ImportTournament(tournament);
                        if (isNew)
                        {
                            ImportService.PopulateWeightCategories(tournament);
                        }
                        ea.Result = tournament;
                    }
                    catch (Exception exception)
                    {
                        // The exception is stored as the result, so OnDownloadCompleted can show
                        // it on the UI thread.
                        ea.Result = exception;
                    }
                };
                // BackgroundWorker raises RunWorkerCompleted on the thread that started it, here
                // the UI thread, so the handler can touch bound properties.
                worker.RunWorkerCompleted += (o, ea) => OnDownloadCompleted(ea.Result);
                worker.RunWorkerAsync();
            }
        }

        private void OnDownloadCompleted(object result)
        {
            // ReloadViewModel sets ErrorMessage itself, so it runs first and the download error
            // written below is not overwritten.
            IsBusy = false;
            ReloadViewModel();

            if (result is Exception exception)
            {
                // A network failure is shown with a "network error" prefix before its message; any
                // other exception shows only its message.
                ErrorMessage = (exception is WebException ? "Ошибка сети: " : string.Empty) + exception.Message;
                return;
            }

            // A failed import throws and is shown above; the list still tells whether it was saved.
            var downloaded = Tournaments.FirstOrDefault(t => t.Id == ((Tournament)result).Id);
            if (downloaded == null)
            {
                ErrorMessage = "Не удалось сохранить турнир!";
                return;
            }
            SelectedTournament = downloaded;
            // Clearing the id disables DownloadCommand until a new id is typed.
            DownloadId = string.Empty;
        }

        private void UpdateCommandExecute()
        {
            var window = new TournamentUpdateForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new TournamentUpdateFormViewModel { TournamentId = SelectedTournament.Id }
            };
            // The list is reloaded only when the update form closes with true.
            if (window.ShowDialog() == true)
            {
                ReloadViewModel();
            }
        }

        /// <summary>
        /// Makes the selected tournament the open one for every page, shows the menu groups of the
        /// stages it has reached and goes to its settings.
        /// </summary>
        private void OpenCommandExecute()
        {
            // Captured so the steps below use one tournament, even if the selection changes while
            // windows are replaced.
            var tournament = SelectedTournament;
            // The pages keep the tournament they were first shown for, so another tournament gets
            // a new main window with none of them.
            if (Application.Current.Properties["TournamentId"] is Guid openId && openId != tournament.Id)
            {
                // The new window becomes MainWindow and is shown before the old one closes, so an
                // open window stays throughout. This happens only when a different tournament was
                // already open; the first open keeps the current window.
                var oldWindow = Application.Current.MainWindow;
                Application.Current.MainWindow = new MainWindow();
                ((MainWindow)Application.Current.MainWindow).SetLoggedUserText((Application.Current.Properties["AuthorizedUser"] as AuthorizedUser)?.Name);
                Application.Current.MainWindow.Show();
                oldWindow?.Close();
            }

            // Other pages read these keys; TeamsViewModel.ReloadViewModel, for one, unboxes
            // TournamentId as a Guid.
            Application.Current.Properties["TournamentId"] = tournament.Id;
            Application.Current.Properties["TournamentDate"] = tournament.StartDate;
            Application.Current.Properties["CurrentCulture"] = new CultureInfo("ru-RU");
            // The sport settings are kept in a static on App, replacing those of any tournament
            // opened before.
            App.SportSettings = TournamentService.GetSportSettings(tournament.SportId);

            // If the main window is not a MainWindow, the properties are still set but no menu
            // groups or page are shown.
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.RestoreStage1Group();
                // The groups add up by stage: State 1 shows only the Stage 1 group, State 2 adds
                // the Stage 2 and help groups, and State 3 adds the Stage 3 group as well.
                if (tournament.State >= TournamentState.Stage2)
                {
                    mainWindow.RestoreStage2Group();
                    mainWindow.RestoreHelpGroup();
                }
                if (tournament.State >= TournamentState.Stage3)
                {
                    mainWindow.RestoreStage3Group();
                }
                // Every open lands on the settings page, whatever stage the tournament has
                // reached.
                mainWindow.ContentSource = new Uri("/Pages/SettingsNew.xaml", UriKind.Relative);
            }
        }

        #endregion
    }
}
