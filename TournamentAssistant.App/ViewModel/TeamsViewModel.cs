/*
 * Shows the current tournament's teams and their members, opens the team and member forms, and
 * imports a team application from an Excel workbook. ReloadViewModel reads the tournament id from
 * the application properties and rebuilds the list, so it must run before the add-team and import
 * commands, which use that id. Each command that changes data opens a modal form or reads a file,
 * and after a successful save it calls SelectTeamAfterReload. That method reloads every team from
 * TeamService and then selects the team that was added or edited, found by its Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using OfficeOpenXml;
using TournamentAssistant.App.Infrastracture.Validators;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    //--------------------------------------------------------------------------
    /// <summary>
    /// The teams of the current tournament with their members: add and edit of both through
    /// TeamForm and TeamMemberForm, and import of a team application from an Excel workbook.
    /// </summary>
    public class TeamsViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// Set only in ReloadViewModel. Until that runs it is Guid.Empty, and a team added or
        /// imported before then would get that id.
        /// </summary>
        private Guid _tournamentId;
        private ObservableCollection<Team> _teams;
        private Team _selectedTeam;
        private TeamRepresentitive _selectedMember;
        /// <summary>
        /// Any value other than Version1 picks VersionTwoValidator in ImportCommandExecute, so
        /// Version2 is also the fallback.
        /// </summary>
        private ImportFileVersion _selectedImportFileVersion = ImportFileVersion.Version2;

        //--------------------------------------------------------------------------
        public ObservableCollection<Team> Teams
        {
            get { return _teams; }
            set
            {
                _teams = value;
                RaisePropertyChanged(() => Teams);
            }
        }

        public Team SelectedTeam
        {
            get { return _selectedTeam; }
            set
            {
                _selectedTeam = value;
                RaisePropertyChanged(() => SelectedTeam);
            }
        }

        public TeamRepresentitive SelectedMember
        {
            get { return _selectedMember; }
            set
            {
                _selectedMember = value;
                RaisePropertyChanged(() => SelectedMember);
            }
        }

        /// <summary>
        /// The application workbook versions there is a validator for.
        /// </summary>
        public List<ImportFileVersion> ImportFileVersions { get; } = new List<ImportFileVersion> { ImportFileVersion.Version1, ImportFileVersion.Version2 };

        public ImportFileVersion SelectedImportFileVersion
        {
            get { return _selectedImportFileVersion; }
            set
            {
                _selectedImportFileVersion = value;
                RaisePropertyChanged(() => SelectedImportFileVersion);
            }
        }

        //--------------------------------------------------------------------------
        public RelayCommand AddTeamCommand { get; private set; }
        public RelayCommand EditTeamCommand { get; private set; }
        public RelayCommand AddMemberCommand { get; private set; }
        public RelayCommand EditMemberCommand { get; private set; }
        public RelayCommand ImportCommand { get; private set; }

        //--------------------------------------------------------------------------
        /// <summary>
        /// Reads nothing from the application properties, so the page can create it in XAML; the
        /// teams are loaded by ReloadViewModel when the page is shown.
        /// </summary>
        public TeamsViewModel()
        {
            AddTeamCommand = new RelayCommand(AddTeamCommandExecute, () => true);
            // The edit and add-member commands are disabled until a team is selected, so their
            // Execute methods can use SelectedTeam without a null check.
            EditTeamCommand = new RelayCommand(EditTeamCommandExecute, () => SelectedTeam != null);
            AddMemberCommand = new RelayCommand(AddMemberCommandExecute, () => SelectedTeam != null);
            EditMemberCommand = new RelayCommand(EditMemberCommandExecute, () => SelectedMember != null);
            ImportCommand = new RelayCommand(ImportCommandExecute, () => true);
        }

        /// <summary>
        /// Loads the teams again and keeps the team that was selected, found by Id.
        /// </summary>
        public void ReloadViewModel()
        {
            _tournamentId = (Guid)Application.Current.Properties["TournamentId"];
            // Captured before Teams is replaced, because the reloaded list holds new Team objects
            // and only the Id still matches. On the first load selectedId is null, no Id equals
            // it, and the first team is chosen; an empty list leaves SelectedTeam null.
            var selectedId = SelectedTeam?.Id;

            Teams = new ObservableCollection<Team>(TeamService.GetTournamentTeams(_tournamentId));
            SelectedTeam = Teams.FirstOrDefault(t => t.Id == selectedId) ?? Teams.FirstOrDefault();
        }

        //--------------------------------------------------------------------------
        private void AddTeamCommandExecute()
        {
            var form = new TeamForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new TeamFormViewModel { Team = new Team { TournamentId = _tournamentId } }
            };

            // The form reports success with DialogResult true; on cancel nothing is reloaded.
            if (form.ShowDialog() == true)
            {
                // The Id is read back from the form's view model. If that Team still has no stored
                // Id, SelectTeamAfterReload finds no match and keeps the selection that
                // ReloadViewModel restored.
                SelectTeamAfterReload(((TeamFormViewModel)form.DataContext).Team.Id);
            }
        }

        private void EditTeamCommandExecute()
        {
            // The form edits a clone, and on success the list is reloaded from the service rather
            // than taking the clone back.
            var form = new TeamForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new TeamFormViewModel { Team = (Team)SelectedTeam.Clone() }
            };

            if (form.ShowDialog() == true)
            {
                // SelectedTeam is still the old object here, and its Id is unchanged by the edit,
                // so the reload finds the same team again.
                SelectTeamAfterReload(SelectedTeam.Id);
            }
        }

        //--------------------------------------------------------------------------
        private void AddMemberCommandExecute()
        {
            var form = new TeamMemberForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new TeamMemberFormViewModel { TeamMember = new TeamRepresentitive { TeamId = SelectedTeam.Id } }
            };

            if (form.ShowDialog() == true)
            {
                // The member list is part of the reloaded team, so the team is reselected to show
                // the new member.
                SelectTeamAfterReload(SelectedTeam.Id);
            }
        }

        private void EditMemberCommandExecute()
        {
            var member = (TeamRepresentitive)SelectedMember.Clone();
            // The form edits the statuses list in place; a copy leaves the shown member as it was
            // when the form is cancelled.
            member.Statuses = new List<MemberStatus>(SelectedMember.Statuses);

            var form = new TeamMemberForm
            {
                Owner = Application.Current.MainWindow,
                DataContext = new TeamMemberFormViewModel { TeamMember = member }
            };

            if (form.ShowDialog() == true)
            {
                // Uses the edited copy's TeamId, so if the form changed the member's team, the
                // selection follows the member to that team.
                SelectTeamAfterReload(member.TeamId);
            }
        }

        //--------------------------------------------------------------------------
        /// <summary>
        /// Checks the first worksheet of the chosen workbook with the validator of the chosen
        /// version; an invalid file or a team already in the tournament is reported and nothing is
        /// saved.
        /// </summary>
        private void ImportCommandExecute()
        {
            var dialog = new OpenFileDialog { Filter = "Excel files(*.xlsx)|*.xlsx" };
            // Cancelling the file dialog leaves everything as it was.
            if (dialog.ShowDialog() != true) return;

            // The validator is picked from the version chosen on the page, not detected from the
            // file. A Version1 workbook checked as Version2 fails the structure check.
            IExcelValidator validator = SelectedImportFileVersion == ImportFileVersion.Version1
                ? (IExcelValidator)new VersionOneValidator()
                : new VersionTwoValidator();

            try
            {
                Team imported;
                using (var package = new ExcelPackage(new FileInfo(dialog.FileName)))
                {
                    // First() throws on a workbook with no worksheets; the catch below shows that
                    // message.
                    var ws = package.Workbook.Worksheets.First();

                    // The document info is checked only in a file of the right structure.
                    if (!validator.ValidateFileStructure(ws) || !validator.ValidateDocumentInfo(ws))
                    {
                        // Returning from inside the using still disposes the package.
                        ModernDialog.ShowMessage(string.Join(Environment.NewLine, validator.GetValidationErrors()), "Заявка не прошла проверку", MessageBoxButton.OK);
                        return;
                    }

                    // Compares against the teams currently loaded, so this check is only as fresh
                    // as the last ReloadViewModel.
                    if (!validator.CanBeProcessed(ws, Teams))
                    {
                        ModernDialog.ShowMessage("Команда из этой заявки уже есть в турнире", "Заявка не импортирована", MessageBoxButton.OK);
                        return;
                    }

                    // Only the parsed team is saved; the worksheet is no longer needed once the
                    // using block ends.
                    imported = ImportService.ImportTeam(validator.ParseTeamResult(ws, _tournamentId));
                }

                // A null result from ImportService means the team was not stored, so there is
                // nothing to select.
                if (imported == null)
                {
                    ModernDialog.ShowMessage("Не удалось сохранить команду", "Заявка не импортирована", MessageBoxButton.OK);
                    return;
                }

                SelectTeamAfterReload(imported.Id);
            }
            catch (Exception ex)
            {
                // A file open in Excel or not a workbook ends here.
                ModernDialog.ShowMessage(ex.Message, "Заявка не импортирована", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Reload keeps the previous selection when it can. The team asked for is then chosen if
        /// present; if it is missing (for example the new team's Id was never set), the team
        /// ReloadViewModel picked is kept.
        /// </summary>
        private void SelectTeamAfterReload(Guid teamId)
        {
            ReloadViewModel();
            SelectedTeam = Teams.FirstOrDefault(t => t.Id == teamId) ?? SelectedTeam;
        }
    }
}
