/*
 * Backs a confirmation dialog with three optional text sections and a confirm command. Each text
 * setter also notifies its matching visibility property, which is computed from the text, so a
 * section shows only when its text is non-empty.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TournamentAssistant.App.Pages.Popups;

namespace TournamentAssistant.App.ViewModel
{
    public class ConfirmationViewModel : ViewModelBase
    {
        private string _question;
        public string Question
        {
            get => _question;
            set
            {
                _question = value;
                RaisePropertyChanged(() => Question);
                RaisePropertyChanged(() => QuestionVisible);
            }
        }

        /// <summary>
        /// Has no backing field, so the view learns of changes only through the notification raised
        /// by the Question setter.
        /// </summary>
        public bool QuestionVisible => !string.IsNullOrEmpty(Question);

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => DescriptionVisible);
            }
        }

        public bool DescriptionVisible => !string.IsNullOrEmpty(Description);

        private string _extraInfo;
        public string ExtraInfo
        {
            get => _extraInfo;
            set
            {
                _extraInfo = value;
                RaisePropertyChanged(() => ExtraInfo);
                RaisePropertyChanged(() => ExtraInfoVisible);
            }
        }

        public bool ExtraInfoVisible => !string.IsNullOrEmpty(ExtraInfo);

        public RelayCommand YesCommand { get; private set; }

        public ConfirmationViewModel()
        {
            YesCommand = new RelayCommand(YesCommandExecute, CanExecute);
        }

        /// <summary>
        /// Always true, so the yes button stays enabled.
        /// </summary>
        private bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Closes the first open Confirmation window with DialogResult true, which makes its
        /// ShowDialog call return true. With no such window open, nothing happens.
        /// </summary>
        private void YesCommandExecute()
        {
            foreach (var window in App.Current.Windows)
            {
                if (window is Confirmation)
                {
                    (window as Confirmation).DialogResult = true;
                    (window as Confirmation).Close();
                    return;
                }
            }
        }
    }
}
