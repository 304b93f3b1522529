/*
 * Edits a tournament's bracket options as a WPF view model: ReloadViewModel fetches the tournament
 * whose id is kept in the application properties and copies its settings into bindable properties.
 * Several setters drive their partner flag, so paired options always hold opposite values.
 * BracketGenerationType also decides whether the continuous-order options are shown and what their
 * default is. SaveCommand writes the properties back into the Tournament on a BackgroundWorker and
 * calls TournamentService. OnSaveCompleted then either closes the open TournamentSettings window
 * or shows an error. UpdateSettingsCommand opens the general settings dialog and reloads after it
 * is confirmed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// Holds no data until ReloadViewModel runs; the constructor only creates the commands.
    /// </summary>
    public class BracketsSettingViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// Runs SaveCommandExecute, which saves off the UI thread.
        /// </summary>
        public RelayCommand SaveCommand { get; private set; }

        /// <summary>
        /// Opens the modal TournamentSettings dialog through UpdateSettingsCommandExecute.
        /// </summary>
        public RelayCommand UpdateSettingsCommand { get; private set; }

        /// <summary>
        /// Filled by ReloadViewModel, or loaded in TrySaveTournamentSettings if still null. The
        /// save copies the bound values into this same object before sending it to the service.
        /// </summary>
        private Tournament _tournament;

        private bool _loading;

        private bool _showNotification;

        private bool _showErrorMessage;

        private string _errorMessage;

        private TournamentType _selectedTournamentType;

        private bool _yearBaseCategories;

        private bool _ageBaseCategories;

        private bool _automaticSortition;

        private bool _manualSortition;

        private List<TournamentType> _tournamentTypes;

        private BracketGenerationType _bracketGenerationType;

        private bool _oneAreaContiniousOrder;

        private bool _allAreasContiniousOrder;

        private bool _continiousOrderVisible;

        private string _bracketGenerationTypeDescription;

        private bool _useAreaLetter;

        private bool _useFightResults;

        private bool _noFightSettings;

        private bool _settingsVisible;

        public Tournament Tournament
        {
            get
            {
                return this._tournament;
            }
            set
            {
                this._tournament = value;
                this.RaisePropertyChanged(() => this.Tournament);
            }
        }

        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        public bool ShowNotification
        {
            get
            {
                return _showNotification;
            }
            set
            {
                _showNotification = value;
                RaisePropertyChanged(() => ShowNotification);
            }
        }

        public bool ShowErrorMessage
        {
            get
            {
                return _showErrorMessage;
            }
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public TournamentType SelectedTournamentType
        {
            get
            {
                return this._selectedTournamentType;
            }
            set
            {
                this._selectedTournamentType = value;
                this.RaisePropertyChanged(() => this.SelectedTournamentType);
            }
        }

        public bool YearBaseCategories
        {
            get
            {
                return _yearBaseCategories;
            }
            // Year-based and age-based categories are two sides of one choice, so this setter
            // keeps AgeBaseCategories as its opposite. Setting AgeBaseCategories directly does not
            // change this flag.
            set
            {
                _yearBaseCategories = value;
                RaisePropertyChanged(() => YearBaseCategories);
                AgeBaseCategories = !_yearBaseCategories;
            }
        }

        public bool AgeBaseCategories
        {
            get
            {
                return _ageBaseCategories;
            }
            set
            {
                _ageBaseCategories = value;
                RaisePropertyChanged(() => AgeBaseCategories);
            }
        }

        public bool AutomaticSortition
        {
            get
            {
                return this._automaticSortition;
            }
            set
            {
                this._automaticSortition = value;
                this.RaisePropertyChanged(() => this.AutomaticSortition);
            }
        }

        public bool ManualSortition
        {
            get
            {
                return this._manualSortition;
            }
            set
            {
                // Manual and automatic sortition are kept opposite here. Setting ManualSortition =
                // true makes AutomaticSortition false.
                this._manualSortition = value;
                this.RaisePropertyChanged(() => this.ManualSortition);
                this.AutomaticSortition = !this._manualSortition;
            }
        }

        public List<TournamentType> TournamentTypes
        {
            get
            {
                return this._tournamentTypes;
            }
            set
            {
                this._tournamentTypes = value;
                this.RaisePropertyChanged(() => this.TournamentTypes);
            }
        }

        public BracketGenerationType BracketGenerationType
        {
            get
            {
                return _bracketGenerationType;
            }
            set
            {
                _bracketGenerationType = value;

                // Second-category brackets have no continuous-order choice, so the options are
                // hidden. AllAreasContiniousOrder is forced false, which in turn sets
                // OneAreaContiniousOrder true.
                if (_bracketGenerationType == BracketGenerationType.SecondCategoryWinnersBracket || _bracketGenerationType == BracketGenerationType.SecondCategoryLosersBracket)
                {
                    ContiniousOrderVisible = false;
                    AllAreasContiniousOrder = false;
                }
                else
                {
                    ContiniousOrderVisible = true;
                    // For the other types the options are shown, and all-areas order becomes the
                    // default only for PlayOffWinnersBracket. Any other type falls back to
                    // one-area order.
                    AllAreasContiniousOrder = _bracketGenerationType == BracketGenerationType.PlayOffWinnersBracket;
                }

                // Refreshes the text shown for the chosen type each time it changes.
                BracketGenerationTypeDescription = EnumHelper.GetBracketGenerationTypeDescription(_bracketGenerationType);
                RaisePropertyChanged(() => BracketGenerationType);
            }
        }

        public bool OneAreaContiniousOrder
        {
            get
            {
                return _oneAreaContiniousOrder;
            }
            set
            {
                _oneAreaContiniousOrder = value;
                RaisePropertyChanged(() => OneAreaContiniousOrder);
            }
        }

        public bool AllAreasContiniousOrder
        {
            get
            {
                return _allAreasContiniousOrder;
            }
            set
            {
                _allAreasContiniousOrder = value;
                RaisePropertyChanged(() => AllAreasContiniousOrder);
                // The two continuous-order flags stay opposite; each assignment here also rewrites
                // OneAreaContiniousOrder.
                OneAreaContiniousOrder = !_allAreasContiniousOrder;
            }
        }

        public bool ContiniousOrderVisible
        {
            get
            {
                return _continiousOrderVisible;
            }
            set
            {
                _continiousOrderVisible = value;
                RaisePropertyChanged(() => ContiniousOrderVisible);
            }
        }

        public string BracketGenerationTypeDescription
        {
            get
            {
                return _bracketGenerationTypeDescription;
            }
            set
            {
                _bracketGenerationTypeDescription = value;
                RaisePropertyChanged(() => BracketGenerationTypeDescription);
            }
        }

        public bool UseAreaLetter
        {
            get
            {
                return _useAreaLetter;
            }
            set
            {
                _useAreaLetter = value;
                RaisePropertyChanged(() => UseAreaLetter);
            }
        }

        public bool UseFightResults
        {
            get
            {
                return _useFightResults;
            }
            set
            {
                _useFightResults = value;
                RaisePropertyChanged(() => UseFightResults);
            }
        }

        public bool NoFightSettings
        {
            get
            {
                return _noFightSettings;
            }
            set
            {
                _noFightSettings = value;
                RaisePropertyChanged(() => NoFightSettings);
            }
        }

        public bool SettingsVisible
        {
            get
            {
                return _settingsVisible;
            }
            set
            {
                _settingsVisible = value;
                this.RaisePropertyChanged(() => this.SettingsVisible);
            }
        }

        /// <summary>
        /// ReloadViewModel is left to the caller to run, so Tournament is still null here.
        /// </summary>
        public BracketsSettingViewModel()
        {
            UpdateSettingsCommand = new RelayCommand(UpdateSettingsCommandExecute, true);

            SaveCommand = new RelayCommand(SaveCommandExecute, Tournament != null && Tournament.GetEditPermissionDate().Date >= DateTime.Now.Date);
        }

        private void UpdateSettingsCommandExecute()
        {
            TournamentSettings wd = new TournamentSettings
            {
                Owner = Application.Current.MainWindow
            };

            var viewModel = new TournamentSettingsViewModel();
            wd.DataContext = viewModel;
            var dlgResult = wd.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true reloads from the service;
            // false or null leaves the current values untouched.
            if (dlgResult.HasValue && dlgResult.Value)
            {
                ReloadViewModel();
            }
        }

        /// <summary>
        /// Resets the error and loading flags, then rebuilds every bound value from the stored
        /// tournament. Unsaved edits are discarded.
        /// </summary>
        public void ReloadViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;

            // Lists every TournamentType value in declaration order, to fill the type selector.
            TournamentTypes = Enum.GetValues(typeof(TournamentType)).Cast<TournamentType>().ToList();

            // Unboxing to Guid throws if the "TournamentId" property is absent, and
            // GetTournament's result is used without a null check.
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            Tournament = TournamentService.GetTournament(tournamentId);

            SelectedTournamentType = Tournament.TournamentType;
            YearBaseCategories = Tournament.YearBasedAge;
            // This must run before the AllAreasContiniousOrder line, because the
            // BracketGenerationType setter overwrites that flag. For example, a stored
            // PlayOffWinnersBracket with AllAreasContiniousOrder false is first set to true at
            // this step, then set back to false below.
            BracketGenerationType = Tournament.BracketGenerationType;
            // Compares enum values by their numeric order, so every state declared after Stage1
            // shows the notification.
            ShowNotification = Tournament.State > TournamentState.Stage1;
            ManualSortition = Tournament.UseManualSortition;
            UseAreaLetter = Tournament.UseAreaLetter;
            UseFightResults = Tournament.UseFightResults;
            NoFightSettings = !Tournament.IsFightFormatSelected;
            AllAreasContiniousOrder = Tournament.AllAreasContiniousOrder;
            // Editing is offered while the date part of the edit-permission date is today or
            // later, and only once a fight format is chosen. For example, a permission date of
            // yesterday hides the settings.
            SettingsVisible = Tournament.GetEditPermissionDate().Date >= DateTime.Now.Date && Tournament.IsFightFormatSelected;

        }

        /// <summary>
        /// Clears the previous error and raises Loading before the worker starts. OnSaveCompleted
        /// lowers Loading again.
        /// </summary>
        private void SaveCommandExecute()
        {
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;

            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                // DoWork runs on a thread-pool thread, so TrySaveTournamentSettings reads the
                // bound properties from off the UI thread.
                worker.DoWork += (o, ea) => TrySaveTournamentSettings((BackgroundWorker)o, ea);
                // When the worker is started from the WPF UI thread, RunWorkerCompleted is raised
                // back on it. This lets OnSaveCompleted touch windows and bound properties.
                worker.RunWorkerCompleted += (o, ea) => OnSaveCompleted(ea);
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Puts a bool from the service into the result on success. Any exception instead becomes
        /// its message string as the result, so the worker never sees the exception.
        /// </summary>
        private void TrySaveTournamentSettings(BackgroundWorker worker, DoWorkEventArgs eventArgs)
        {
            try
            {
                // Covers a save run before ReloadViewModel. The field is set directly, so no
                // property-change notification is raised from the worker thread.
                if (Tournament == null)
                {
                    var tournamentId = (Guid)System.Windows.Application.Current.Properties["TournamentId"];
                    _tournament = TournamentService.GetTournament(tournamentId);
                }

                // Copies only these seven settings. NoFightSettings, SettingsVisible and the other
                // display flags are not written back.
                Tournament.YearBasedAge = YearBaseCategories;
                Tournament.TournamentType = SelectedTournamentType;
                Tournament.BracketGenerationType = BracketGenerationType;
                Tournament.UseManualSortition = ManualSortition;
                Tournament.AllAreasContiniousOrder = AllAreasContiniousOrder;
                Tournament.UseAreaLetter = UseAreaLetter;
                Tournament.UseFightResults = UseFightResults;

                bool result = TournamentService.UpdateTournamentSettings(Tournament);
                // Caches the year-based choice in the application properties for other views. This
                // happens whether the service returned true or false.
                Application.Current.Properties["TournamentYearBasedAge"] = Tournament.YearBasedAge;
                eventArgs.Result = result;
            }
            catch (Exception exp)
            {
                eventArgs.Result = exp.Message;
            }
        }

        /// <summary>
        /// Only a boolean true counts as success. A false, or the exception message string, both
        /// lead to the same fixed error text.
        /// </summary>
        private void OnSaveCompleted(RunWorkerCompletedEventArgs eventArgs)
        {
            if (eventArgs.Result is bool saved && saved)
            {
                // Finds the first open TournamentSettings window and sets its DialogResult to
                // true. It then closes the window and stops looking; if no such window is open,
                // nothing is closed.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is TournamentSettings settingsForm)
                    {
                        settingsForm.DialogResult = true;
                        settingsForm.Close();
                        break;
                    }
                }
            }
            else
            {
                ErrorMessage = "Сохранить настройки не удалось!";
                ShowErrorMessage = true;
            }

            // Runs on both outcomes, so the loading indicator always clears.
            Loading = false;
        }

    }
}
