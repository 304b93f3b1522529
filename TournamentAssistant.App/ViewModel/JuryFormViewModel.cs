/*
 * Backs a dialog that adds or edits a tournament jury member (a TournamentStaff) along with the
 * positions that member holds. Setting Titles builds JuryPositions as an ordered, unchecked
 * checklist, and setting Model afterwards ticks the entries that match the member's roles, so
 * Titles must be set before Model. UpdateRoles writes the ticked entries back into Model.Roles.
 * SaveCommand validates the model, saves it through TournamentService on a background thread and,
 * on success, closes the open JuryForm window with a positive dialog result.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class JuryFormViewModel : ViewModelBase
    {
        private Guid _tournamentId;
        private bool _showErrorMessage;
        private bool _loading;
        private string _errorMessage;
        /// <summary>
        /// Staff member being edited; a successful save replaces it with the object the service
        /// returns.
        /// </summary>
        private TournamentStaff _model;
        private bool _isNew;

        private IEnumerable<JudgeTitle> _titles;
        private ObservableCollection<CheckedListItem<JudgeTitle>> _juryPositions;

        public Guid TournamentId
        {
            get => _tournamentId;
            set
            {
                _tournamentId = value;
                RaisePropertyChanged(() => TournamentId);
            }
        }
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
        public TournamentStaff Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);

                // Matching is by Id, so a role object from another source still ticks the entry
                // with the same Id. If JuryPositions is not built yet, the null-conditional yields
                // null for every role and the Where drops them all, so nothing gets ticked.
                if (Model?.Roles == null) return;
                foreach (var position in Model.Roles.Select(role => JuryPositions?.FirstOrDefault(p => p.Item.Id.Equals(role.Id))).Where(position => position != null))
                {
                    position.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Needs a non-empty last name and at least one role; UpdateRoles raises its change
        /// notification, since this property has no setter.
        /// </summary>
        public bool IsReady => !string.IsNullOrEmpty(Model.LastName) && Model.Roles.ToArray().Length > 0;
        
        public bool IsNew
        {
            get => _isNew;
            set
            {
                _isNew = value;
                RaisePropertyChanged(() => IsNew);
            }
        }
        public IEnumerable<JudgeTitle> Titles
        {
            get => _titles;
            set
            {
                _titles = value;
                RaisePropertyChanged(() => Titles);
                // Each assignment builds a fresh checklist sorted by Order, so earlier ticks are
                // lost; titles with Order 3, 1, 2 are listed as 1, 2, 3.
                JuryPositions = new ObservableCollection<CheckedListItem<JudgeTitle>>(GetCheckedLIstItems(_titles.OrderBy(s => s.Order)));
                foreach (var position in JuryPositions)
                {
                    position.IsChecked = false;
                }
            }
        }
        public ObservableCollection<CheckedListItem<JudgeTitle>> JuryPositions
        {
            get => _juryPositions;
            set
            {
                _juryPositions = value;
                RaisePropertyChanged(() => JuryPositions);
            }
        }
        
        public RelayCommand SaveCommand { get; private set; }

        public JuryFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;
            // The command can always run; validation happens inside SaveCommandExecute, which
            // reports failures through ErrorMessage rather than disabling the button.
            SaveCommand = new RelayCommand(SaveCommandExecute, () => true, false);
        }

        private bool CanExecute()
        {
            // Besides the last name and at least one role, this also requires a first name, and it
            // fails when Model is null.
            return Model != null && !string.IsNullOrEmpty(Model.LastName) && !string.IsNullOrEmpty(Model.FirstName) && Model.Roles.Count() > 0;
        }

        public void UpdateRoles()
        {
            // Roles keep the checklist order, which is ascending Order; with three positions where
            // the first and third are ticked, Roles becomes those two titles.
            Model.Roles = JuryPositions.Where(p => p.IsChecked).Select(p => p.Item).ToArray();
            RaisePropertyChanged(() => IsReady);
        }

        private IEnumerable<CheckedListItem<JudgeTitle>> GetCheckedLIstItems(IEnumerable<JudgeTitle> titles)
        {
            return titles.Select(title => new CheckedListItem<JudgeTitle>()
            {
                IsChecked = false,
                Item = title
            }).ToList();
        }
        private void SaveCommandExecute()
        {
            if (!CanExecute())
            {
                ShowErrorMessage = true;
                ErrorMessage = "Не заполнены все обязательные поля на форме";
                return;
            }

            // Clears any earlier error and shows the busy state before the save starts.
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;

            var worker = new BackgroundWorker();
            // Runs off the UI thread; a thrown exception is stored as the Result, so the
            // completion handler sees a non-TournamentStaff value instead of the worker faulting.
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    ea.Result = TournamentService.AddUpdateJury(Model, TournamentId);
                }
                catch (Exception e)
                {
                    ea.Result = e;
                }
            };
            worker.RunWorkerCompleted += (o, ea) =>
            {
                // Any other Result, including a stored exception or a null return, falls through
                // to the failure branch and the dialog stays open.
                if (ea.Result is TournamentStaff result)
                {
                    Model = result;
                    // Only the first JuryForm found is closed; setting DialogResult to true tells
                    // the code that opened it as a dialog that the save succeeded.
                    foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                    {
                        if (!(window is JuryForm)) continue;
                        (window as JuryForm).DialogResult = true;
                        (window as JuryForm).Close();
                        break;
                    }
                }
                else
                {
                    ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                }

                // Runs on both branches, so the busy state always ends.
                Loading = false;
                worker.Dispose();
            };
            worker.RunWorkerAsync();
        }
    }
}
