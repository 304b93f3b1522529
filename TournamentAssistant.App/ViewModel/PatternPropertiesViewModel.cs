/*
 * Backs a read-only panel that shows a tournament's pattern settings and opens a dialog for
 * editing them. ReloadViewModel fetches the tournament whose Guid is stored under "TournamentId"
 * in the application properties. It copies that tournament's PatternSettings into bindable
 * properties and decides whether editing is offered. Several settings come in either/or pairs, and
 * setting the primary flag of a pair also sets its partner to the opposite value, so a reload only
 * assigns the primaries. UpdateSettingsCommand shows TournamentPatternSettingsForm modally with
 * its own view model, and only a true dialog result, which that view model sets after a successful
 * save, triggers another reload.
 */
using FirstFloor.ModernUI.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class PatternPropertiesViewModel : ViewModelBase, IViewModel
    {
        #region Variables
        /// <summary>
        /// Result of the last TournamentService.GetTournamentSettings call; ReloadViewModel reads
        /// it for the edit-permission check, and the dialog is handed this same object.
        /// </summary>
        private Tournament _tournament;
        private bool _loading;
        private bool _showErrorMessage;
        private string _errorMessage;
        private bool _useBracketsExecutionType;
        private BracketGenerationType _defaultBracketGenerationType;
        private string _bracketGenerationTypeDescription;
        private bool _useScoreJudgingPrinciple;
        private bool _useCountJudgingPrinciple;
        /// <summary>
        /// The partner fields _useScoreAsAvg, _useTableExecutionType, _useTroughSequence and
        /// _useCountJudgingPrinciple are assigned here only by their primary's setter, as the
        /// opposite of the primary value.
        /// </summary>
        private bool _useScoreAsAvg;
        private bool _useTableExecutionType;
        private bool _useIndividualSequence;
        private bool _useTroughSequence;
        private int _judgeCount;
        private bool _useAccuracyResults;
        private bool _useScoreAsSum;
        private bool _useExtraRound;
        private bool _noPatternSettings;
        private bool _settingsVisible;
        #endregion

        #region Properties

        /// <summary>
        /// Tournament object
        /// </summary>
        public Tournament Tournament
        {
            get { return _tournament; }
            set
            {
                _tournament = value;
                RaisePropertyChanged(() => Tournament);
            }
        }

        /// <summary>
        /// Whether loading or not
        /// </summary>
        public bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        /// <summary>
        /// Whether error message should be displayed or not
        /// </summary>
        public bool ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Whether bracket execution type
        /// </summary>
        public bool UseBracketsExecutionType
        {
            get { return _useBracketsExecutionType; }
            set
            {
                _useBracketsExecutionType = value;
                RaisePropertyChanged(() => UseBracketsExecutionType);
                // Keeps the pair exclusive in one direction only: assigning UseTableExecutionType
                // directly leaves this flag unchanged. E.g. a reload with UseBracketsExecutionType
                // false ends with UseTableExecutionType true.
                UseTableExecutionType = !_useBracketsExecutionType;
            }
        }

        public BracketGenerationType DefaultBracketGenerationType
        {
            get { return _defaultBracketGenerationType; }
            set
            {
                _defaultBracketGenerationType = value;
                // The description is refreshed before this property's own notification is raised,
                // so a view reacting to DefaultBracketGenerationType already finds the matching
                // text.
                this.BracketGenerationTypeDescription = EnumHelper.GetBracketGenerationTypeDescription(_defaultBracketGenerationType);
                RaisePropertyChanged(() => DefaultBracketGenerationType);
            }
        }

        /// <summary>
        /// Description for bracket generation
        /// </summary>
        public string BracketGenerationTypeDescription
        {
            get { return _bracketGenerationTypeDescription; }
            set
            {
                _bracketGenerationTypeDescription = value;
                RaisePropertyChanged(() => BracketGenerationTypeDescription);
            }
        }

        /// <summary>
        /// Whether score judging principle
        /// </summary>
        public bool UseScoreJudgingPrinciple
        {
            get { return _useScoreJudgingPrinciple; }
            set
            {
                _useScoreJudgingPrinciple = value;
                RaisePropertyChanged(() => UseScoreJudgingPrinciple);
                // The count principle is the complement of the score principle; a stored true for
                // score gives false for count.
                UseCountJudgingPrinciple = !_useScoreJudgingPrinciple;
            }
        }

        /// <summary>
        /// Whether count judging principle
        /// </summary>
        public bool UseCountJudgingPrinciple
        {
            get { return _useCountJudgingPrinciple; }
            set
            {
                _useCountJudgingPrinciple = value;
                RaisePropertyChanged(() => UseCountJudgingPrinciple);
            }
        }

        /// <summary>
        /// Whether using score as average
        /// </summary>
        public bool UseScoreAsAvg
        {
            get { return _useScoreAsAvg; }
            set
            {
                _useScoreAsAvg = value;
                RaisePropertyChanged(() => UseScoreAsAvg);
            }
        }

        /// <summary>
        /// Whether using table execution type
        /// </summary>
        public bool UseTableExecutionType
        {
            get { return _useTableExecutionType; }
            set
            {
                _useTableExecutionType = value;
                RaisePropertyChanged(() => UseTableExecutionType);
            }
        }

        /// <summary>
        /// Whether use individual sequence
        /// </summary>
        public bool UseIndividualSequence
        {
            get { return _useIndividualSequence; }
            set
            {
                _useIndividualSequence = value;
                RaisePropertyChanged(() => UseIndividualSequence);
                // Trough sequence is derived as the opposite of individual sequence; there is no
                // stored value of its own.
                UseTroughSequence = !_useIndividualSequence;
            }
        }

        /// <summary>
        /// Whether use trough sequence
        /// </summary>
        public bool UseTroughSequence
        {
            get { return _useTroughSequence; }
            set
            {
                _useTroughSequence = value;
                RaisePropertyChanged(() => UseTroughSequence);
            }
        }

        /// <summary>
        /// Copied from the stored settings as is; no range is enforced in this view model.
        /// </summary>
        public int JudgeCount
        {
            get { return _judgeCount; }
            set
            {
                _judgeCount = value;
                RaisePropertyChanged(() => JudgeCount);
            }
        }

        public bool UseAccuracyResults
        {
            get { return _useAccuracyResults; }
            set
            {
                _useAccuracyResults = value;
                RaisePropertyChanged(() => UseAccuracyResults);
            }
        }

        public bool UseScoreAsSum
        {
            get { return _useScoreAsSum; }
            set
            {
                _useScoreAsSum = value;
                RaisePropertyChanged(() => UseScoreAsSum);
                // Sum and average are exclusive: UseScoreAsSum true yields UseScoreAsAvg false,
                // and false yields true.
                UseScoreAsAvg = !_useScoreAsSum;
            }
        }

        public bool UseExtraRound
        {
            get { return _useExtraRound; }
            set
            {
                _useExtraRound = value;
                RaisePropertyChanged(() => UseExtraRound);
            }
        }

        

        /// <summary>
        /// Whether we have patttern settings or not
        /// </summary>
        public bool NoPatternSettings
        {
            get { return _noPatternSettings; }
            set
            {
                _noPatternSettings = value;
                RaisePropertyChanged(() => NoPatternSettings);
            }
        }

        /// <summary>
        /// Whether settings are visible
        /// </summary>
        public bool SettingsVisible
        {
            get { return _settingsVisible; }
            set
            {
                _settingsVisible = value;
                RaisePropertyChanged(() => SettingsVisible);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Gets the UpdateSettingsCommand.
        /// </summary>
        public RelayCommand UpdateSettingsCommand { get; private set; }
        #endregion
        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public PatternPropertiesViewModel()
        {
            object user = Application.Current.Properties["AuthorizedUser"];

            UpdateSettingsCommand = new RelayCommand(UpdateSettingsCommandExecute, true);
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Opens the editing dialog modally over the main window and blocks until it closes. The
        /// dialog's view model reads this.Tournament.Id in its Tournament setter, so
        /// ReloadViewModel must have loaded Tournament first; a null Tournament throws while the
        /// dialog is being set up.
        /// </summary>
        private void UpdateSettingsCommandExecute()
        {
            Window ownerWindow = Application.Current.MainWindow;
            Window patternSettingsWindow = new TournamentPatternSettingsForm();
            patternSettingsWindow.Owner = ownerWindow;
            patternSettingsWindow.DataContext = new TournamentPatternSettingsFormViewModel { Tournament = this.Tournament };
            // ShowDialog returns false when the window is closed without DialogResult being set,
            // so cancelling or closing the dialog skips the reload.
            bool? dialogResult = patternSettingsWindow.ShowDialog();

            if (dialogResult.HasValue && dialogResult.Value == true)
            {
                // The saved values are fetched again from the service rather than copied from the
                // dialog's view model.
                ReloadViewModel();
            }
        }
        #endregion

        #region IViewModel members

        /// <summary>
        /// IViewModel entry point that resets the status flags, loads settings by the id kept in
        /// Application.Current.Properties, then mirrors them into the bound properties. The
        /// unboxing cast throws if "TournamentId" is absent or does not hold a Guid.
        /// </summary>
        public void ReloadViewModel()
        {
            // Clears any error banner and busy flag left from an earlier state before fetching.
            ShowErrorMessage = false;
            Loading = false;
            
            Guid tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            // Assigning through the property raises its change notification; _tournament then
            // holds the object that the SettingsVisible check below uses.
            Tournament = TournamentService.GetTournamentSettings(tournamentId);
            // PatternSettings is dereferenced without a null check; an Id equal to Guid.Empty is
            // what NoPatternSettings reports as settings that are not there.
            PatternSettings ps = Tournament.PatternSettings;
            NoPatternSettings = ps.Id == Guid.Empty;
            // Only the primary flag of each pair is assigned, and the setters derive the partners,
            // so the order of these assignments does not affect the result.
            UseBracketsExecutionType = ps.UseBracketsExecutionType;
            UseIndividualSequence = ps.UseIndividualSequence;
            UseAccuracyResults = ps.UseAccuracyResults;
            UseExtraRound = ps.UseExtraRound;
            UseScoreAsSum = ps.UseScoreAsSum;
            UseScoreJudgingPrinciple = ps.UseScoreJudgingPrinciple;
            // Setting this also recomputes BracketGenerationTypeDescription through EnumHelper.
            DefaultBracketGenerationType = ps.DefaultBracketGenerationType;
            JudgeCount = ps.JudgeCount;
            // Editing is offered only while today is not past the edit permission date and the
            // pattern format is selected. Only the date parts are compared, so the whole last day
            // still counts.
            SettingsVisible = _tournament.GetEditPermissionDate().Date >= DateTime.Now.Date && _tournament.IsPatternFormatSelected;
        }
        #endregion
    }
}
