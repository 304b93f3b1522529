/*
 * Backs the change-category confirmation popup by exposing the sportsman, source and destination
 * category names, a notification flag and a Yes command for binding. The constructor loads the
 * current tournament and turns the notification on once the tournament has moved past Stage1.
 * Executing Yes finds the open ChangeCategory popup, marks its dialog result as true and closes
 * it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;

namespace TournamentAssistant.App.ViewModel
{
    public class ChangeCategoryViewModel : ViewModelBase
    {
        private bool _showNotification;
        public bool ShowNotification
        {
            get
            {
                return _showNotification;
            }
            set
            {
                // The setter raises PropertyChanged even when the value is unchanged, so bound
                // views refresh on every assignment.
                this._showNotification = value;
                this.RaisePropertyChanged<bool>(() => this.ShowNotification);
            }
        }

        private string _sportsman;
        public string Sportsman
        {
            get => _sportsman;
            set
            {
                this._sportsman = value;
                this.RaisePropertyChanged<string>(() => this.Sportsman);
            }
        }

        private string _sourceCategory;
        public string SourceCategory
        {
            get => _sourceCategory;
            set
            {
                this._sourceCategory = value;
                this.RaisePropertyChanged<string>(() => this.SourceCategory);
            }
        }

        private string _destinationCategory;
        public string DestinationCategory
        {
            get => _destinationCategory;
            set
            {
                this._destinationCategory = value;
                this.RaisePropertyChanged<string>(() => this.DestinationCategory);
            }
        }
        
        public RelayCommand YesCommand { get; private set; }

        public ChangeCategoryViewModel()
        {
            YesCommand = new RelayCommand(YesCommandExecute, CanExecute);

            // Requires "TournamentId" to be stored as a Guid in application properties before
            // construction, since the unboxing cast throws otherwise.
            var tournament = Core.Services.TournamentService.GetTournamentWithCategories((Guid)Application.Current.Properties["TournamentId"]);

            // Compares enum order, so any state declared after Stage1 shows the notification.
            ShowNotification = tournament.State > TournamentState.Stage1;
        }

        /// <summary>
        /// Always true, so Yes is never disabled.
        /// </summary>
        private bool CanExecute()
        {
            return true;
        }

        private void YesCommandExecute()
        {
            foreach (var window in Application.Current.Windows)
            {
                if (window is Pages.Popups.ChangeCategory)
                {
                    (window as Pages.Popups.ChangeCategory).DialogResult = true;
                    (window as Pages.Popups.ChangeCategory).Close();
                    // Stops at the first matching popup, and does nothing when none is open.
                    return;
                }
            }
        }
    }
}
