/*
 * Loads the current tournament and reports which of its four competition formats are enabled.
 * ReloadViewModel rebuilds TournamentAllowedFormats from the tournament's flags. It then sets each
 * Is* flag from IsOnlySelectedFormat and notifies AllFormatsVisible, which is true when at least
 * two formats are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class NewSettingsViewModel : ViewModelBase, IViewModel
    {
        private Tournament _tournament;

        #region Event

        public event EventHandler Loaded;

        #endregion

        #region Formats

        private bool _isFight;
        private bool _isPattern;
        private bool _isPowerBreaking;
        private bool _isSpecialTecnique;

        public bool IsFight
        {
            get => _isFight;
            set
            {
                _isFight = value; RaisePropertyChanged(() => IsFight);
            }
        }
        public bool IsPattern
        {
            get => _isPattern;
            set
            {
                _isPattern = value; RaisePropertyChanged(() => IsPattern);
            }
        }
        public bool IsPowerBreaking
        {
            get => _isPowerBreaking;
            set
            {
                _isPowerBreaking = value; RaisePropertyChanged(() => IsPowerBreaking);
            }
        }
        public bool IsSpecialTecnique
        {
            get => _isSpecialTecnique;
            set {
                _isSpecialTecnique = value; RaisePropertyChanged(() => IsSpecialTecnique);
            }
        }
   
        /// <summary>
        /// Counts enabled formats on every read, so Fights and Patterns enabled gives 2 and true.
        /// Change notification for it is raised only at the end of ReloadViewModel.
        /// </summary>
        public bool AllFormatsVisible => TournamentAllowedFormats.Count(f => f.Value) >= 2;

        /// <summary>
        /// Доступные форматы турнира
        /// </summary>
        public Dictionary<TournamentFormats, bool> TournamentAllowedFormats = new Dictionary<TournamentFormats, bool>();

        #endregion

        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public NewSettingsViewModel()
        {
        }

        public void ReloadViewModel()
        {
            // Unboxing throws if the TournamentId property is missing or not a Guid.
            var tournamentId = (Guid)Application.Current.Properties["TournamentId"];

            _tournament = TournamentService.GetTournament(tournamentId);

            // A fresh dictionary is needed on each reload because Add throws on a key that already
            // exists.
            TournamentAllowedFormats = new Dictionary<TournamentFormats, bool>();

            TournamentAllowedFormats.Add(TournamentFormats.Fights, _tournament.IsFightFormatSelected);
            TournamentAllowedFormats.Add(TournamentFormats.Patterns, _tournament.IsPatternFormatSelected);
            TournamentAllowedFormats.Add(TournamentFormats.PowerBreaking, _tournament.IsPowerBreakingFormatSelected);
            TournamentAllowedFormats.Add(TournamentFormats.SpecialTechnique, _tournament.IsSpecialTechniqueFormatSelected);

            // With only Fights enabled, IsFight is true and the other three are false. With none
            // enabled, all four are true. With two or more enabled, all four are false.
            IsFight = IsOnlySelectedFormat(TournamentFormats.Fights);
            IsPattern = IsOnlySelectedFormat(TournamentFormats.Patterns);
            IsPowerBreaking = IsOnlySelectedFormat(TournamentFormats.PowerBreaking);
            IsSpecialTecnique = IsOnlySelectedFormat(TournamentFormats.SpecialTechnique);
            RaisePropertyChanged(() => AllFormatsVisible);
        }
        /// <summary>
        /// Проверка на то что формат турнира используется только для этого типа формата
        /// </summary>
        /// <param name="targetformat"></param>
        /// <returns></returns>
        private bool IsOnlySelectedFormat(TournamentFormats targetformat)
        {
            // The target's own flag is never checked. The result is false as soon as any other
            // format is enabled, and true otherwise.
            foreach (var format in TournamentAllowedFormats)
            {
                if (format.Key != targetformat && format.Value == true) return false; 
            }
            return true;
        }
    }
}
