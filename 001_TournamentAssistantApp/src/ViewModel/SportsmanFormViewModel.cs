using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// The sportsman edited in NewSportsmanForm with what the form offers to choose from; the
    /// opener reads Sportsman back when the form closes with true.
    /// Placeholder: only what the opener sets and reads; the form's saving comes with the form.
    /// </summary>
    public class SportsmanFormViewModel : ViewModelBase
    {
        public bool Extended { get; set; }

        public DateTime TournamentDate { get; set; }

        public bool YearBasedAge { get; set; }

        public List<TournamentCategory> Categories { get; set; }

        public List<PatternCategory> PatternCategories { get; set; }

        public List<TeamRepresentitive> Coaches { get; set; }

        public Sportsman Sportsman { get; set; }

        public bool IsPattern { get; set; }

        public bool IsCombat { get; set; }

        public bool PatternConfirmed { get; set; }

        public bool CombatConfirmed { get; set; }
    }
}
