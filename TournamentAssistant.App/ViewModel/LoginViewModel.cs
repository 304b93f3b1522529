/*
 * View model for a login popup that checks the entered user name and password and posts them as a
 * password-grant form request to the configured web API's token endpoint. A worker thread sends
 * the request. The result comes back as either an AuthorizedUser or an error string, and the
 * completion handler picks its branch by that type. On success it publishes the user to the
 * application and main window and closes the login popup. Otherwise it shows an error message, and
 * in both cases it clears the loading flag.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using TournamentAssistant.Core.Models.Auth;

namespace TournamentAssistant.App.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        #region private propreties
        /// <summary>
        /// Base web API address read once at construction; the token request appends "/token" to
        /// it.
        /// </summary>
        private readonly string _baseEndPointAddress;

        private UserInfo _user;
        private bool _showErrorMessage;
        private bool _loading;
        private string _errorMessage;
        #endregion

        #region Public Propreties
        /// <summary>
        /// Set only after a successful login; until then it holds an empty instance created in the
        /// constructor.
        /// </summary>
        public AuthorizedUser AuthorizedUser { get; private set; }
        public UserInfo User
        {
            get { return _user; }
            set
            {
                _user = value;
                RaisePropertyChanged(() => User);
            }
        }
        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }

        public bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public RelayCommand<object> LoginCommand { get; private set; }

        #endregion

        #region Constructor and Initialization
        public LoginViewModel()
        {
            // These go through the property setters, so bound views get change notifications with
            // the initial values.
            ShowErrorMessage = false;
            Loading = false;
            User = new UserInfo();
            AuthorizedUser = new AuthorizedUser();

            _baseEndPointAddress = ConfigurationManager.AppSettings["webApiEndPoint"];

            LoginCommand = new RelayCommand<object>(LoginCommandExecute, CanExecute);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Always enabled, because input is checked inside LoginCommandExecute, which shows an
        /// error instead of disabling the button.
        /// </summary>
        private bool CanExecute(object arg)
        {
            return true;
        }
        /// <summary>
        /// Runs on the UI thread. The bound parameter must be the PasswordBox itself; its Password
        /// is read here, as a control cannot be read from the worker thread.
        /// </summary>
        private void LoginCommandExecute(object obj)
        {
            var passwordBox = obj as PasswordBox;

            // A wrong parameter type, a blank user name or a blank password each stop the login
            // before any request, with a fixed message shown.
            if (passwordBox == null || string.IsNullOrWhiteSpace(User.UserName) || string.IsNullOrWhiteSpace(passwordBox.Password))
            {
                ErrorMessage = "Не заданы имя пользователя и пароль";
                ShowErrorMessage = true;
                return;
            }

            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;
            // The password is copied to a string here so the worker only needs that value.
            var password = passwordBox.Password;
            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                worker.DoWork += (o, ea) => TryAuthorize(o as BackgroundWorker, ea, password);
                // BackgroundWorker raises this on the context that called RunWorkerAsync, here the
                // UI thread, so the handler can touch windows and bound properties.
                worker.RunWorkerCompleted += (o, ea) => OnAuthorizationCompleted(ea);
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Result is an AuthorizedUser or, on any exception, the exception's message string;
        /// OnAuthorizationCompleted tells them apart by type.
        /// </summary>
        private void TryAuthorize(BackgroundWorker worker, DoWorkEventArgs eventArgs, string password)
        {
            try
            {
                eventArgs.Result = SendAuthenticationRequest(password);
            }
            catch (Exception e)
            {
                // The message text is stored but never displayed, because the completion handler
                // shows its own fixed text for every non-user result.
                eventArgs.Result = e.Message;
            }
        }

        private AuthorizedUser SendAuthenticationRequest(string password)
        {
            using (var client = new WebClient())
            {
                client.Headers.Set("Accept", "application/json");
                client.Headers.Set("Content-Type", "application/x-www-form-urlencoded");
                var data = new NameValueCollection
                {
                    ["grant_type"] = "password",
                    ["username"] = User.UserName,
                    ["password"] = password
                };
                // UploadValues sends the collection form-encoded and throws a WebException on an
                // error status, such as a rejected login, so that failure ends up in
                // TryAuthorize's catch.
                var tokenBytesArray = client.UploadValues(_baseEndPointAddress + "/token", "POST", data);
                var foundUser =
                    JsonConvert.DeserializeObject<AuthorizedUser>(System.Text.Encoding.Default.GetString(tokenBytesArray));

                // Name is set from the entered user name, not read from the response; a null
                // deserialization result would throw here and fall into the error branch.
                foundUser.Name = User.UserName;
                return foundUser;
            }
        }

        private void OnAuthorizationCompleted(RunWorkerCompletedEventArgs eventArgs)
        {
            var foundUser = eventArgs.Result as AuthorizedUser;
            if (foundUser != null)
            {
                // Stored under the "AuthorizedUser" key so other code can read the logged-in user
                // from the application-wide property bag.
                Application.Current.Properties["AuthorizedUser"] = foundUser;
                AuthorizedUser = foundUser;
                (Application.Current.MainWindow as MainWindow)?.SetLoggedUserText(AuthorizedUser.Name);

                // Only the first open Login popup is given a true DialogResult and closed; the
                // loop stops there.
                foreach (var window in Application.Current.Windows)
                {
                    if (window is Pages.Popups.Login)
                    {
                        (window as Pages.Popups.Login).DialogResult = true;
                        (window as Pages.Popups.Login).Close();
                        break;
                    }
                }
            }
            else
            {
                // Shown for every failure, whether bad credentials, a network error or an
                // unreadable response.
                ErrorMessage = "Логин или пароль введены неверно!";
                ShowErrorMessage = true;
            }
            // Cleared in both branches, so the loading indicator always stops once the request
            // finishes.
            Loading = false;
        }
        #endregion
    }
}
