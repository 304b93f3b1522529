/*
 * Lists the current tournament's structures and lets the user add, edit or delete them through
 * modal dialogs. ReloadViewModel loads the tournament with its structures and replaces
 * TournamentStructureList, whose setter selects the first item and updates NoRecordsFound. Adding
 * appends the dialog's structure locally, editing passes a clone and reloads on OK, and deleting
 * asks for confirmation before calling TournamentService. AddCommand depends on _tournament, which
 * only ReloadViewModel sets.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class TournamentStructureViewModel : ViewModelBase, IViewModel
    {
        private DateTime _tournamentDate;
        private Tournament _tournament;

        private bool _isBusy;
        private bool _noRecordsFound;
        private ObservableCollection<TournamentStructure> _tournamentStructureList;
        private TournamentStructure _selectedStructure;
        private string _helpMessage;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged(() => IsBusy); }
        }

        public bool NoRecordsFound
        {
            get { return _noRecordsFound; }
            set
            {
                _noRecordsFound = value;
                RaisePropertyChanged(() => NoRecordsFound);
            }
        }

        /// <summary>
        /// The setter notifies first, then selects the first item (null for an empty list) and sets
        /// NoRecordsFound for a null or empty list. Assigning null leaves the previous selection in
        /// place.
        /// </summary>
        public ObservableCollection<TournamentStructure> TournamentStructureList
        {
            get { return _tournamentStructureList; }
            set
            {
                _tournamentStructureList = value;

                RaisePropertyChanged(() => TournamentStructureList);

                if (_tournamentStructureList != null)
                {
                    SelectedStructure = _tournamentStructureList.FirstOrDefault();
                }

                NoRecordsFound = _tournamentStructureList == null || _tournamentStructureList.Count == 0;
            }
        }

        public TournamentStructure SelectedStructure
        {
            get { return _selectedStructure; }
            set
            {
                _selectedStructure = value;

                RaisePropertyChanged(() => SelectedStructure);
            }
        }

        public string HelpMessage
        {
            get { return _helpMessage; }
            set { _helpMessage = value; RaisePropertyChanged(() => HelpMessage); }
        }

        public RelayCommand ReloadCommand { get; private set; }

        public RelayCommand DeleteCommand { get; private set; }

        public RelayCommand AddCommand { get; private set; }

        public RelayCommand EditCommand { get; private set; }

        public bool IsActive => SelectedStructure != null;

        public TournamentStructureViewModel()
        {
            // Unboxing throws during construction if TournamentDate is missing from application
            // properties or is not a DateTime.
            _tournamentDate = (DateTime)Application.Current.Properties["TournamentDate"];

            ReloadCommand = new RelayCommand(ReloadCommandExecute, () => true);

            AddCommand = new RelayCommand(AddCommandExecute, () => true);

            // Edit and Delete both act on SelectedStructure, so they are offered only while a
            // structure is selected.
            EditCommand = new RelayCommand(EditCommandExecute, () => SelectedStructure != null);

            DeleteCommand = new RelayCommand(DeleteCommandExecute, () => SelectedStructure != null);
        }

        public void ReloadViewModel()
        {
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            _tournament = TournamentService.GetTournamentWithStructures(tournamentId);
            TournamentStructureList = new ObservableCollection<TournamentStructure>(_tournament.TournamentStructures);
        }

        private void ReloadCommandExecute()
        {
            ReloadViewModel();
        }

        private void AddCommandExecute()
        {
            // The new structure is prefilled from the loaded tournament. The bool cast throws if
            // YearBasedAge holds no value.
            var form = new StructureForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new StructureFormViewModel
                {
                    Structure = new TournamentStructure()
                    {
                        TournamentId = _tournament.Id,
                        TournamentDate = _tournament.StartDate,
                        YearBased = (bool)_tournament.YearBasedAge,
                        Name = _tournament.Name
                    }
                }
            };

            // GetValueOrDefault treats a dialog closed without a result (null) as cancelled.
            if (form.ShowDialog().GetValueOrDefault())
            {
                // The added item comes from the dialog's view model, not from a reload through
                // TournamentService.
                var vm = (StructureFormViewModel)form.DataContext;
                var newStructure = vm.Structure;

                if (TournamentStructureList == null)
                {
                    TournamentStructureList = new ObservableCollection<TournamentStructure>();
                }

                TournamentStructureList.Add(newStructure);
                // SingleOrDefault returns null if no item matches the new Id, and throws if
                // several items share it.
                SelectedStructure = TournamentStructureList.SingleOrDefault(t => t.Id == newStructure.Id);
                NoRecordsFound = TournamentStructureList.Count == 0;
            }
        }

        private void EditCommandExecute()
        {
            var form = new StructureForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new StructureFormViewModel()
                {
                    Structure = (TournamentStructure)SelectedStructure.Clone()
                }
            };

            if (form.ShowDialog().GetValueOrDefault())
            {
                ReloadViewModel();
            }
        }

        private void DeleteCommandExecute()
        {
            var window = new Confirmation
            {
                Owner = Application.Current.MainWindow,
                DataContext = new ConfirmationViewModel
                {
                    Question = "Вы собираетесь удалить структурную позицию турнира",
                    Description = SelectedStructure?.Name,
                    ExtraInfo = string.Empty
                }
            };

            if (window.ShowDialog().GetValueOrDefault())
            {
                // The item is removed locally only when the service reports success. The selection
                // then falls to the first remaining item, or null when the list is empty.
                if (TournamentService.DeleteTournamentStructure(SelectedStructure.Id))
                {
                    TournamentStructureList.Remove(SelectedStructure);
                    SelectedStructure = TournamentStructureList.FirstOrDefault();
                    NoRecordsFound = TournamentStructureList.Count == 0;
                }
            }
        }
    }
}
