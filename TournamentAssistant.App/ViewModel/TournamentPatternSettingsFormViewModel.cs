/*
 * Drives the modal dialog that edits a tournament's pattern settings and saves them through
 * TournamentService. Assigning Tournament refetches the tournament by its Id and copies the stored
 * PatternSettings into editable properties. The either/or partners (table versus brackets, trough
 * versus individual, count versus score, average versus sum) are read-only properties computed
 * from the primary flag. SaveCommand runs the save on a BackgroundWorker:
 * TrySaveTournamentSettings writes the edited values back onto the tournament's PatternSettings
 * and stores the service result, and OnSaveCompleted then either closes the dialog with a true
 * DialogResult or shows an error. Loading stays true while a save runs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class TournamentPatternSettingsFormViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Holds the tournament as fetched by the Tournament setter; TrySaveTournamentSettings
        /// changes its PatternSettings in place before handing them to the service.
        /// </summary>
        private Tournament _tournament;
        private bool _loading;
        private bool _showErrorMessage;
        private string _errorMessage;
        private bool _useBracketsExecutionType;
        private BracketGenerationType _defaultBracketGenerationType;
        private string _bracketGenerationTypeDescription;
        private bool _useScoreJudgingPrinciple;
        private int _judgeCount;
        private bool _useAccuracyResults;
        private bool _useScoreAsSum;
        private bool _useExtraRound;
        private bool _noPatternSettings;
        private bool _settingsVisible;
        private bool _useIndividualSequence;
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
                // Only value.Id is used: the passed object is replaced by whatever
                // GetTournamentSettings returns for that Id. A null value throws here on the Id
                // read.
                _tournament = TournamentService.GetTournamentSettings(value.Id);
                RaisePropertyChanged(() => Tournament);
                // PatternSettings is never null here: a tournament without stored settings gets
                // empty ones (Id Guid.Empty) from the converter.
                PatternSettings ps = Tournament.PatternSettings;
                // Each primary flag is copied once; the partner properties need no assignment
                // because they are computed from these values whenever they are read.
                UseBracketsExecutionType = ps.UseBracketsExecutionType;
                UseIndividualSequence = ps.UseIndividualSequence;
                UseAccuracyResults = ps.UseAccuracyResults;
                UseExtraRound = ps.UseExtraRound;
                UseScoreAsSum = ps.UseScoreAsSum;
                UseScoreJudgingPrinciple = ps.UseScoreJudgingPrinciple;
                DefaultBracketGenerationType = ps.DefaultBracketGenerationType;
                JudgeCount = ps.JudgeCount;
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
            }
        }

        public BracketGenerationType DefaultBracketGenerationType
        {
            get { return _defaultBracketGenerationType; }
            set
            {
                _defaultBracketGenerationType = value;
                // The description is derived from the type through EnumHelper on every change, so
                // the text shown always matches the selected type.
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
            }
        }

        /// <summary>
        /// Count of judges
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

        /// <summary>
        /// Whether use accuracy results
        /// </summary>
        public bool UseAccuracyResults
        {
            get { return _useAccuracyResults; }
            set
            {
                _useAccuracyResults = value;
                RaisePropertyChanged(() => UseAccuracyResults);
            }
        }

        /// <summary>
        /// Whether use score for determining rank
        /// </summary>
        public bool UseScoreAsSum
        {
            get { return _useScoreAsSum; }
            set
            {
                _useScoreAsSum = value;
                RaisePropertyChanged(() => UseScoreAsSum);
            }
        }

        /// <summary>
        /// Whether extra round
        /// </summary>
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
            }
        }

        /// <summary>
        /// Derived rather than stored: true exactly when UseScoreJudgingPrinciple is false, so it
        /// has no setter and no field to keep in step.
        /// </summary>
        public bool UseCountJudgingPrinciple
        {
            get { return !UseScoreJudgingPrinciple; }
        }

        /// <summary>
        /// True exactly when UseScoreAsSum is false; saving stores only the sum flag.
        /// </summary>
        public bool UseScoreAsAvg
        {
            get { return !UseScoreAsSum; }
        }

        /// <summary>
        /// Reads the backing field directly, which gives the same value as negating
        /// UseBracketsExecutionType.
        /// </summary>
        public bool UseTableExecutionType
        {
            get { return !_useBracketsExecutionType; }
        }

        /// <summary>
        /// True exactly when individual sequence is off; only UseIndividualSequence is persisted.
        /// </summary>
        public bool UseTroughSequence
        {
            get { return !_useIndividualSequence; }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Gets the SaveCommand.
        /// </summary>
        public RelayCommand SaveCommand { get; private set; }
        #endregion
        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public TournamentPatternSettingsFormViewModel()
        {
            SaveCommand = new RelayCommand(SaveCommandExecute, true);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Save tournament
        /// </summary>
        private void SaveCommandExecute()
        {
            // Clears the previous error before the new attempt so an old failure message is not
            // shown while this save runs.
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            // Loading stays true until OnSaveCompleted resets it, whichever way the save ends.
            Loading = true;
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                // DoWork runs on a thread-pool thread, so the service call does not block the
                // dialog's UI thread.
                worker.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs ea)
            {
                this.TrySaveTournamentSettings((BackgroundWorker)o, ea);
            });
                // RunWorkerCompleted is raised through the synchronization context of the thread
                // that called RunWorkerAsync, here the WPF UI thread, which is why OnSaveCompleted
                // can touch windows directly.
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs ea)
            {
                this.OnSaveCompleted(ea);
            });
                // Returns at once; the outcome arrives later through the RunWorkerCompleted
                // handler.
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Try save tournament settings
        /// </summary>
        /// <param name="worker">Background worker</param>
        /// <param name="eventArgs">DoWorkEventArgs</param>
        private void TrySaveTournamentSettings(BackgroundWorker worker, DoWorkEventArgs eventArgs)
        {
            // Every exception is caught and turned into a string Result, because reading
            // RunWorkerCompletedEventArgs.Result after an exception escaped DoWork would itself
            // throw.
            try
            {
                // Fallback when Tournament was never assigned: the tournament is loaded from the
                // Guid stored under "TournamentId" in the application properties.
                if (_tournament == null)
                {
                    Guid tournamentId = (Guid)Application.Current.Properties["TournamentId"];
                    _tournament = TournamentService.GetTournamentSettings(tournamentId);
                }

                // Creates an unsaved settings object (Id Guid.Empty) tied to this tournament and
                // seeded with the tournament's own bracket generation type; that seed is
                // overwritten by the copy below.
                if (_tournament.PatternSettings == null)
                {
                    _tournament.PatternSettings = new PatternSettings()
                    {
                        Id = Guid.Empty,
                        TournamentId = _tournament.Id,
                        DefaultBracketGenerationType = _tournament.BracketGenerationType
                    };
                }

                // Writes each editable primary value back; the derived partners are not stored,
                // since they follow from these.
                _tournament.PatternSettings.UseBracketsExecutionType = UseBracketsExecutionType;
                _tournament.PatternSettings.UseScoreAsSum = UseScoreAsSum;
                _tournament.PatternSettings.UseScoreJudgingPrinciple = UseScoreJudgingPrinciple;
                _tournament.PatternSettings.DefaultBracketGenerationType = DefaultBracketGenerationType;
                _tournament.PatternSettings.UseExtraRound = UseExtraRound;
                _tournament.PatternSettings.JudgeCount = JudgeCount;
                _tournament.PatternSettings.UseAccuracyResults = UseAccuracyResults;
                _tournament.PatternSettings.UseIndividualSequence = UseIndividualSequence;

                // The service's return value becomes the worker's Result; OnSaveCompleted treats
                // only a boxed bool true as success.
                eventArgs.Result = TournamentService.AddUpdateTournamentPatternSettings(_tournament.PatternSettings);
            }
            catch (Exception ex)
            {
                // The exception text becomes the Result, but OnSaveCompleted does not display it;
                // it only sees a non-bool and takes the error branch.
                eventArgs.Result = ex.Message;
            }
        }


        /// <summary>
        /// On save completed, hide settings panel and notify user
        /// </summary>
        /// <param name="eventArgs">The result from the async operation</param>
        private void OnSaveCompleted(RunWorkerCompletedEventArgs eventArgs)
        {
            // Success needs a boxed bool that is true; false, the exception message string from
            // the catch block, or any other value counts as failure.
            if (eventArgs.Result is bool && (bool)eventArgs.Result)
            {
                // Looks for the first open TournamentPatternSettingsForm among the application's
                // windows; setting its DialogResult to true makes ShowDialog in
                // PatternPropertiesViewModel return true and reload.
                foreach (Window win in Application.Current.Windows)
                {
                    if (win is TournamentPatternSettingsForm)
                    {
                        (win as TournamentPatternSettingsForm).DialogResult = true;
                        (win as TournamentPatternSettingsForm).Close();
                        // Stops after the first matching form, so only one such window is closed
                        // even if several are open.
                        break;
                    }
                }
                
            }
            else
            {
                // The same fixed message is shown whatever caused the failure.
                ErrorMessage = "Сохранить настройки не удалось!";
                ShowErrorMessage = true;
            }

            // Cleared after either branch so the busy indicator ends once the save has completed.
            Loading = false;
        }
        #endregion
    }
}
