/*
 * Validates and saves a tournament structure edited in StructureForm. The save command checks the
 * name and age range first and shows an error text when they fail; otherwise it sets Loading,
 * sends the structure to TournamentService.AddUpdateTournamentStructure on a BackgroundWorker, and
 * in the completion callback either takes the returned structure and closes the open StructureForm
 * with a true dialog result, or shows a failure message.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;

using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using TournamentAssistant.App.Pages.Popups;

namespace TournamentAssistant.App.ViewModel
{
    public class StructureFormViewModel : ViewModelBase
    {
		public bool ShowErrorMessage
        {
            get => _showErrorMessage;
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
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

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public TournamentStructure Structure
        {
            get => _structure;
            set
            {
                _structure = value;
                RaisePropertyChanged(() => Structure);
            }
        }

        private bool _showErrorMessage;
        private bool _loading;
        private string _errorMessage;

        private TournamentStructure _structure;

		public RelayCommand SaveCommand { get; private set; }

        /// <summary>
        /// The save command is always enabled; validation happens in SaveCommandExecute, so failing
        /// input produces a message instead of a disabled button.
        /// </summary>
        public StructureFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;

            SaveCommand = new RelayCommand(this.SaveCommandExecute, () => true, false);
        }

        /// <summary>
        /// Zero counts as an unfilled age, and the range must strictly increase: MinAge 10 and
        /// MaxAge 18 pass, while 10 and 10, or 0 and 18, fail; a null or empty Name also fails.
        /// </summary>
        private bool CanExecute()
        {
            return Structure != null
                && !string.IsNullOrEmpty(Structure.Name)
                && Structure.MinAge != 0
                && Structure.MaxAge != 0
                && Structure.MinAge < Structure.MaxAge;
        }

        private void SaveCommandExecute()
        {
            if (!CanExecute())
            {
                ShowErrorMessage = true;
                ErrorMessage = "Проверьте заполнение всех обязательных полей на форме.  " + Environment.NewLine
                    + "Также убедитесь, что параметры МИНИМАЛЬНЫЙ ВОЗРАСТ и МАКСИМАЛЬНЫЙ ВОЗРАСТ заполнены корректно.";
                return;
            }

            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;
            var worker = new System.ComponentModel.BackgroundWorker();
            // DoWork runs off the UI thread; an exception is stored as the result rather than
            // thrown, so the completion handler sees either the saved structure or an exception
            // object.
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    ea.Result = TournamentService.AddUpdateTournamentStructure(Structure);
                }
                catch (Exception e)
                {
                    ea.Result = e;
                }
            };
            worker.RunWorkerCompleted += (o, ea) =>
            {
                // The as cast gives null both for a stored exception and for a null return, and
                // both end in the failure message.
                var addedStructure = ea.Result as TournamentStructure;
                if (addedStructure != null)
                {
                    this.Structure = addedStructure;
                    // Closes the first open StructureForm found among the application's windows,
                    // reporting success to whoever opened it as a dialog.
                    foreach (var item in Application.Current.Windows)
                    {
                        if (item is StructureForm)
                        {
                            (item as StructureForm).DialogResult = true;
                            (item as StructureForm).Close();
                            break;
                        }
                    }
                }
                else
                {
                    ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                }
                // Reached on both paths, so the busy state always ends and the worker is disposed
                // once per save.
                this.Loading = false;
				worker.Dispose();
            };
            worker.RunWorkerAsync();
        }
	}
}
