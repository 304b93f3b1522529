using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TournamentAssistant.App.Views;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// The sportsman edited in NewSportsmanForm with what the form offers to choose from. Save
    /// writes the format flags back into the sportsman, saves it in the background and closes the
    /// form with true; the opener then reads Sportsman back.
    /// </summary>
    public class SportsmanFormViewModel : ViewModelBase
    {
        private bool _showErrorMessage;
        private bool _loading;
        private string _errorMessage;
        private Sportsman _sportsman;
        private bool _isPattern;
        private bool _isCombat;
        private bool _patternConfirmed;
        private bool _combatConfirmed;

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

        /// <summary>
        /// Shows the format and category part of the form.
        /// </summary>
        public bool Extended { get; set; }

        public DateTime TournamentDate { get; set; }

        public bool YearBasedAge { get; set; }

        public List<TournamentCategory> Categories { get; set; }

        public List<PatternCategory> PatternCategories { get; set; }

        public List<TeamRepresentitive> Coaches { get; set; }

        public Sportsman Sportsman
        {
            get => _sportsman;
            set
            {
                _sportsman = value;
                RaisePropertyChanged(() => Sportsman);
                RaisePropertyChanged(() => Weight);
            }
        }

        /// <summary>
        /// CurrentWeight is kept in grams; the form edits it in kilograms.
        /// </summary>
        public double Weight
        {
            get => Sportsman == null ? 0 : Sportsman.CurrentWeight / 1000d;
            set
            {
                if (Sportsman == null) return;
                Sportsman.CurrentWeight = (int)Math.Round(value * 1000);
                RaisePropertyChanged(() => Weight);
            }
        }

        public bool IsPattern
        {
            get => _isPattern;
            set
            {
                _isPattern = value;
                RaisePropertyChanged(() => IsPattern);
            }
        }

        public bool IsCombat
        {
            get => _isCombat;
            set
            {
                _isCombat = value;
                RaisePropertyChanged(() => IsCombat);
            }
        }

        public bool PatternConfirmed
        {
            get => _patternConfirmed;
            set
            {
                _patternConfirmed = value;
                RaisePropertyChanged(() => PatternConfirmed);
            }
        }

        public bool CombatConfirmed
        {
            get => _combatConfirmed;
            set
            {
                _combatConfirmed = value;
                RaisePropertyChanged(() => CombatConfirmed);
            }
        }

        public RelayCommand SaveCommand { get; private set; }

        public SportsmanFormViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;
            // Always enabled; the check runs on save so the user sees why nothing was saved.
            SaveCommand = new RelayCommand(SaveCommandExecute, () => true);
        }

        private bool CanExecute()
        {
            return Sportsman != null
                   && !string.IsNullOrEmpty(Sportsman.LastName)
                   && !string.IsNullOrEmpty(Sportsman.FirstName)
                   && Sportsman.CoachId != Guid.Empty;
        }

        private void SaveCommandExecute()
        {
            if (!CanExecute())
            {
                ShowErrorMessage = true;
                ErrorMessage = "Не заполнены все обязательные поля на форме";
                return;
            }

            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            Loading = true;

            Sportsman.Age = GlobalHelper.CalculateAge(Sportsman.DateOfBirth, TournamentDate, YearBasedAge);
            UpdateFormats();

            var worker = new BackgroundWorker();
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    ea.Result = TournamentService.AddUpdateSportsman(Sportsman);
                }
                catch (Exception ex)
                {
                    // Stored as the result so the completion handler shows the error.
                    ea.Result = ex;
                }
            };
            worker.RunWorkerCompleted += (o, ea) =>
            {
                // The service returns an empty sportsman when nothing was stored.
                if (ea.Result is Sportsman saved && saved.Id != Guid.Empty)
                {
                    SetCategoryNames(saved);
                    Sportsman = saved;
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window is NewSportsmanForm)
                        {
                            (window as NewSportsmanForm).DialogResult = true;
                            (window as NewSportsmanForm).Close();
                            break;
                        }
                    }
                }
                else
                {
                    ErrorMessage = "Что-то пошло не так! Информация не сохранена!";
                    ShowErrorMessage = true;
                }

                Loading = false;
                worker.Dispose();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Writes the form's format flags into fresh copies of the assessments, adding the combat
        /// and pattern entries when missing. The clone the form edits shares its list with the
        /// opener's sportsman, so the old entries are left as they are.
        /// </summary>
        private void UpdateFormats()
        {
            var formats = Sportsman.TournamentFormatAssessments.Select(a => (TournamentFormatAssessment)a.Clone()).ToList();
            SetFormat(formats, FormatAssessment.Combat, IsCombat, CombatConfirmed);
            SetFormat(formats, FormatAssessment.PatternIndividual, IsPattern, PatternConfirmed);
            Sportsman.TournamentFormatAssessments = formats;

            Sportsman.InFights = IsCombat;
            Sportsman.InFightsConfirmed = CombatConfirmed;
            Sportsman.InPatterns = IsPattern;
            Sportsman.InPatternsConfirmed = PatternConfirmed;
        }

        private void SetFormat(List<TournamentFormatAssessment> formats, FormatAssessment format, bool isActive, bool confirmed)
        {
            var assessment = formats.FirstOrDefault(a => a.FormatAssessment == format);
            if (assessment == null)
            {
                assessment = new TournamentFormatAssessment { SportsmanId = Sportsman.Id, FormatAssessment = format };
                formats.Add(assessment);
            }

            assessment.IsActive = isActive;
            assessment.Confirmed = confirmed;
        }

        /// <summary>
        /// The saved sportsman carries category ids only; the names are built the way the
        /// weighting list builds them.
        /// </summary>
        private void SetCategoryNames(Sportsman saved)
        {
            var category = Categories?.FirstOrDefault(c => c.Id == saved.TournamentCategoryId);
            saved.TournamentCategory = category == null
                ? null
                : GlobalHelper.CompositeCategoryName(category, false, true, YearBasedAge, TournamentDate.Year);

            var patternCategory = PatternCategories?.FirstOrDefault(c => c.Id == saved.TournamentPatternCategoryId);
            saved.TournamentPatternCategory = patternCategory == null
                ? null
                : GlobalHelper.CompositePatternCategoryName(patternCategory, YearBasedAge, TournamentDate.Year, true);
        }
    }
}
