/*
 * Manages a tournament's judge signature, secretary signature and stamp images, plus two flags on
 * whether and how they are used. ReloadViewModel loads the tournament whose id is in the
 * application properties and copies its values into the bound properties. Each add command runs an
 * image file through AdvancedSignatureExtractor, ImageProcessor.CropImageWithPadding and
 * ImageProcessor.BitmapSourceToDataUri, keeps the resulting string on both the property and the
 * tournament, and saves the whole tournament through TournamentService.UpdateSignaturesAndStapm;
 * each delete command sets the value to null and saves the same way. Changing either flag also
 * saves at once.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using TournamentAssistant.App.Infrastracture.Helpers;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace TournamentAssistant.App.ViewModel
{
    public class SignaturesAndStampsViewModel : ViewModelBase, IViewModel
    {
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Holds the stamp as the string BitmapSourceToDataUri produced, or null after deletion;
        /// the image properties do not save by themselves, the commands do.
        /// </summary>
        public string Stamp{
            get => _stamp;
            set
            {
                _stamp = value;
                RaisePropertyChanged(() => Stamp);
            }
        }

        public string JudgeSignature
        {
            get => _judgeSignature;
            set
            {
                _judgeSignature = value;
                RaisePropertyChanged(() => JudgeSignature);
            }
        }

        public string SecretarySignature
        {
            get => _secretarySignature;
            set
            {
                _secretarySignature = value;
                RaisePropertyChanged(() => SecretarySignature);
            }
        }

        /// <summary>
        /// Unlike the image properties, each assignment writes the flag onto _tournament and saves
        /// it, including the assignment in ReloadViewModel, so _tournament must be loaded before
        /// this setter runs.
        /// </summary>
        public bool SignaturesAndStampsAreAvailable
        {
            get => _signaturesAndStampsAreAvailable;
            set
            {
                _signaturesAndStampsAreAvailable = value;
                RaisePropertyChanged(() => SignaturesAndStampsAreAvailable);
                _tournament.SignaturesAndStampsAreAvailable = _signaturesAndStampsAreAvailable;
                TournamentService.UpdateSignaturesAndStapm(_tournament);
            }
        }

        /// <summary>
        /// Same save-on-set rule as SignaturesAndStampsAreAvailable: each set, even to the current
        /// value, saves the whole tournament.
        /// </summary>
        public bool StampOverSecretarySignature
        {
            get => _stampOverSecretarySignature;
            set
            {
                _stampOverSecretarySignature = value;
                RaisePropertyChanged(() => StampOverSecretarySignature);
                _tournament.StampOverSecretarySignature = this.StampOverSecretarySignature;
                TournamentService.UpdateSignaturesAndStapm(_tournament);
            }
        }

        /// <summary>
        /// The tournament that every command and flag setter modifies and passes to the service;
        /// null until ReloadViewModel runs.
        /// </summary>
        private Tournament _tournament;
        private bool _isBusy;
        private string _stamp;
        private string _judgeSignature;
        private string _secretarySignature;
        private bool _signaturesAndStampsAreAvailable;
        private bool _stampOverSecretarySignature;

        public RelayCommand AddJudgeSignatureCommand { get; private set; }

        public RelayCommand DeleteJudgeSignatureCommand { get; private set; }

        public RelayCommand AddSecretarySignatureCommand { get; private set; }

        public RelayCommand DeleteSecretarySignatureCommand { get; private set; }

        public RelayCommand AddStampCommand { get; private set; }

        public RelayCommand DeleteStampCommand { get; private set; }

        /// <summary>
        /// The true passed to the add commands is MVVM Light's keepTargetAlive flag, so they have
        /// no can-execute check; each delete command is enabled only while its image string is
        /// non-empty.
        /// </summary>
        public SignaturesAndStampsViewModel()
        {
            this.AddJudgeSignatureCommand = new RelayCommand(AddJudgeSignatureCommandExecute, true); 
            this.DeleteJudgeSignatureCommand = new RelayCommand(DeleteJudgeSignatureCommandExecure, () => !string.IsNullOrEmpty(JudgeSignature), false);
            this.AddSecretarySignatureCommand = new RelayCommand(AddSecretarySignatureCommandExecute, true);
            this.DeleteSecretarySignatureCommand = new RelayCommand(DeleteSecretarySignatureCommandExecure, () => !string.IsNullOrEmpty(SecretarySignature), false);
            this.AddStampCommand = new RelayCommand(AddStampCommandExecute, true);
            this.DeleteStampCommand = new RelayCommand(DeleteStampCommandExecure, () => !string.IsNullOrEmpty(Stamp), false);
        }

        /// <summary>
        /// _tournament is assigned first because the two flag setters below write to it; each of
        /// them also triggers a save, so a reload saves the tournament twice.
        /// </summary>
        public void ReloadViewModel()
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            _tournament = TournamentService.GetTournamentWithExtraInfo(tournamentId);
            JudgeSignature = _tournament.JudgeSignature;
            SecretarySignature = _tournament.SecretarySignature;
            Stamp = _tournament.Stamp;
            SignaturesAndStampsAreAvailable = _tournament.SignaturesAndStampsAreAvailable;
            StampOverSecretarySignature = _tournament.StampOverSecretarySignature;
        }

        /// <summary>
        /// Only a confirmed dialog proceeds: ShowDialog returns a nullable bool, and == true
        /// excludes both false and null.
        /// </summary>
        private void AddJudgeSignatureCommandExecute(){

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "Images|*.jpg;*.png;*.bmp"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Get the path of specified file
                string filePath = openFileDialog.FileName;
                try
                {
                    // Extraction, cropping with a padding argument of 10 and conversion to a data
                    // URI string run in that order; a failure in any of them is caught before
                    // JudgeSignature changes, leaving the old signature shown and stored.
                    BitmapSource signature =  AdvancedSignatureExtractor.ExtractSignature(filePath);
                    BitmapSource croppedSignature = ImageProcessor.CropImageWithPadding(signature, 10);
                    JudgeSignature = ImageProcessor.BitmapSourceToDataUri(croppedSignature);
                    _tournament.JudgeSignature = JudgeSignature;
                    TournamentService.UpdateSignaturesAndStapm(_tournament);
                }
                catch(Exception ex)
                {
                    // Any exception from the pipeline or the save ends here; the modal message
                    // asks for an image with margins around the signature so that its bounds can
                    // be found.
                    Window messageWindow = new MessageForm();
                    messageWindow.Owner = Application.Current.MainWindow;
                    messageWindow.DataContext = new MessageFormViewModel
                    {
                        Title = "ОШИБКА ",
                        Description = "В момент обработки изображения возникла проблема " + Environment.NewLine + 
                        "Убедитесь, что загружаемое изображение имеет отступы вокруг. Это необходимо для корректного определения границ подписи"+ Environment.NewLine,
                    };
                    messageWindow.ShowDialog();
                }
            }

        }

        /// <summary>
        /// Clears the judge signature on the property and the tournament and saves; the delete
        /// command's can-execute then turns false because the string is null.
        /// </summary>
        private void DeleteJudgeSignatureCommandExecure()
        {
            JudgeSignature = null;
            _tournament.JudgeSignature = JudgeSignature;
            TournamentService.UpdateSignaturesAndStapm(_tournament);
        }


        /// <summary>
        /// Same flow as the judge signature, storing the result in SecretarySignature and on the
        /// tournament's SecretarySignature.
        /// </summary>
        private void AddSecretarySignatureCommandExecute()
        {

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "Images|*.jpg;*.png;*.bmp"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Get the path of specified file
                string filePath = openFileDialog.FileName;
                try
                {
                    BitmapSource signature = AdvancedSignatureExtractor.ExtractSignature(filePath);
                    BitmapSource croppedSignature = ImageProcessor.CropImageWithPadding(signature, 10);
                    // Only reached when extraction and cropping succeed; the tournament is saved
                    // with the new secretary signature right after.
                    SecretarySignature = ImageProcessor.BitmapSourceToDataUri(croppedSignature);
                    _tournament.SecretarySignature = SecretarySignature;
                    TournamentService.UpdateSignaturesAndStapm(_tournament);
                }
                catch (Exception ex)
                {
                    Window messageWindow = new MessageForm();
                    messageWindow.Owner = Application.Current.MainWindow;
                    messageWindow.DataContext = new MessageFormViewModel
                    {
                        Title = "ОШИБКА ",
                        Description = "В момент обработки изображения возникла проблема " + Environment.NewLine +
                        "Убедитесь, что загружаемое изображение имеет отступы вокруг. Это необходимо для корректного определения границ подписи" + Environment.NewLine,
                    };
                    messageWindow.ShowDialog();
                }
            }

        }

        /// <summary>
        /// Nulls the secretary signature and saves the whole tournament.
        /// </summary>
        private void DeleteSecretarySignatureCommandExecure()
        {
            SecretarySignature = null;
            _tournament.SecretarySignature = SecretarySignature;
            TournamentService.UpdateSignaturesAndStapm(_tournament);
        }

        /// <summary>
        /// The stamp goes through the same signature extractor and the same padding of 10, so
        /// signature and stamp images are processed alike.
        /// </summary>
        private void AddStampCommandExecute()
        {

            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "Images|*.jpg;*.png;*.bmp"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Get the path of specified file
                string filePath = openFileDialog.FileName;
                try
                {
                    BitmapSource signature = AdvancedSignatureExtractor.ExtractSignature(filePath);
                    BitmapSource croppedSignature = ImageProcessor.CropImageWithPadding(signature, 10);
                    // As with the signatures, a failure before this line leaves the previous stamp
                    // in place.
                    Stamp = ImageProcessor.BitmapSourceToDataUri(croppedSignature);
                    _tournament.Stamp = Stamp;
                    TournamentService.UpdateSignaturesAndStapm(_tournament);
                }
                catch (Exception ex)
                {
                    Window messageWindow = new MessageForm();
                    messageWindow.Owner = Application.Current.MainWindow;
                    messageWindow.DataContext = new MessageFormViewModel
                    {
                        Title = "ОШИБКА ",
                        Description = "В момент обработки изображения возникла проблема " + Environment.NewLine +
                        "Убедитесь, что загружаемое изображение имеет отступы вокруг. Это необходимо для корректного определения границ подписи" + Environment.NewLine,
                    };
                    messageWindow.ShowDialog();
                }
            }

        }

        /// <summary>
        /// Nulls the stamp and saves, which disables DeleteStampCommand until a new stamp is added.
        /// </summary>
        private void DeleteStampCommandExecure()
        {
            Stamp = null;
            _tournament.Stamp = Stamp;
            TournamentService.UpdateSignaturesAndStapm(_tournament);
        }

    }
}
