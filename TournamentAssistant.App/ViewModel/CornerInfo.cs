using System;
using GalaSoft.MvvmLight;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// One corner (sportsman) of the pair shown in the execution form; Score and IsWinner change
    /// while the form is open.
    /// </summary>
    public class CornerInfo : ObservableObject
    {
        private Guid _id;
        private string _name;
        private string _team;
        private string _age;
        private string _weight;
        private string _score;
        private string _qualification;
        private bool _isWinner;

        public Guid Id { get => _id; set => Set(ref _id, value); }

        public string Name { get => _name; set => Set(ref _name, value); }

        public string Team { get => _team; set => Set(ref _team, value); }

        public string Age { get => _age; set => Set(ref _age, value); }

        public string Weight { get => _weight; set => Set(ref _weight, value); }

        public string Score { get => _score; set => Set(ref _score, value); }

        public string Qualification { get => _qualification; set => Set(ref _qualification, value); }

        public bool IsWinner { get => _isWinner; set => Set(ref _isWinner, value); }
    }
}
