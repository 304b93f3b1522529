/*
 * Describes a pattern competition category and tells bound views when its display state changes.
 * Only the properties with backing fields raise PropertyChanged, through OnPropertyChanged. The
 * auto-properties and the computed ones (AgeRange, PeopleCount, PeopleCountLegend, display names)
 * raise nothing, so their new values are seen only when they are read again. Setting
 * TableFormatInfo also replaces Rounds, which gives the table rounds as an observable list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;

namespace TournamentAssistant.Core.Models
{
    public class PatternCategory : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool? TournamentYearBasedAge { get; set; }
        public int? TournamentYear { get; set; }

        public int Order { get; set; }
        public Guid Id { get; set; }
        public Guid TournamentId { get; set; }
        public string Name { get; set; }
        public string ExtraInfo { get; set; }
        public Gender Gender { get; set; }
        public int MinAge { get; set; }
        public int MaxAge { get; set; }
        public QualificationType QualificationType { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        /// <summary>
        /// Built on every read from the two bounds; for example, MinAge 7 and MaxAge 9 give "7-9".
        /// </summary>
        public string AgeRange => $"{MinAge}-{MaxAge}";
        public bool IsDirty { get; set; }


        private bool _confirmed;
        public bool Confirmed
        {
            get => _confirmed;
            set
            {
                _confirmed = value;
                OnPropertyChanged(nameof(Confirmed));
            }
        }

        private bool _isReady;
        public bool IsReady
        {
            get => _isReady;
            set
            {
                _isReady = value;
                OnPropertyChanged(nameof(IsReady));
            }
        }

        private int _area;
        public int Area
        {
            get => _area;
            set
            {
                _area = value;
                OnPropertyChanged(nameof(Area));
            }
        }

        private BracketsInfo _bracketsInfo;
        public BracketsInfo BracketsInfo
        {
            get => _bracketsInfo;
            set
            {
                _bracketsInfo = value;
                OnPropertyChanged(nameof(BracketsInfo));
            }
        }

        private TableFormatCompetitionInfo _tableFormatInfo;
        public TableFormatCompetitionInfo TableFormatInfo
        {
            get => _tableFormatInfo;
            set
            {
                _tableFormatInfo = value;
                // Rounds is replaced only when both the info and its Rounds list are present, so
                // assigning null keeps the previous Rounds. The new ObservableCollection copies
                // the list's items. Rounds added or removed through Rounds later do not reach
                // TableFormatInfo.Rounds, although both hold the same CompetitionRound objects.
                if (_tableFormatInfo is not null && _tableFormatInfo.Rounds is not null)
                {
                    Rounds = new(_tableFormatInfo.Rounds);
                }

                // Raised after Rounds has already announced its own change.
                OnPropertyChanged(nameof(TableFormatInfo));
            }
        }

        private ObservableCollection<CompetitionRound> _rounds;
        public ObservableCollection<CompetitionRound> Rounds
        {
            get => _rounds;
            set
            {
                _rounds = value;
                OnPropertyChanged(nameof(Rounds));
            }
        }

        private bool _isHighlighted;
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                OnPropertyChanged(nameof(IsHighlighted));
            }
        }

        private bool _isBracketsExecutionType;
        public bool IsBracketsExecutionType
        {
            get => _isBracketsExecutionType;
            set
            {
                _isBracketsExecutionType = value;
                OnPropertyChanged(nameof(IsBracketsExecutionType));
            }
        }

        /// <summary>
        /// Both names come from GlobalHelper.CompositePatternCategoryName. ExtendedDisplayName
        /// fixes the arguments to true and 0. DisplayName returns a delegate, so callers pass the
        /// year-based flag and tournament year themselves, as in DisplayName(flag, year).
        /// </summary>
        public string ExtendedDisplayName => GlobalHelper.CompositePatternCategoryName(this, true, 0, false);
        public Func<bool, int, string> DisplayName => (yearBasedAge, tournamentYear) => GlobalHelper.CompositePatternCategoryName(this, yearBasedAge, tournamentYear, false);

        /// <summary>
        /// Starts as an empty list, so PeopleCount is 0 until People is replaced; a null People
        /// makes both counts throw.
        /// </summary>
        public List<Sportsman> People { get; set; } = new List<Sportsman>();
        public int PeopleCount => GetPeopleCount();
        public string PeopleCountLegend => GetPeopleCountLegend();

        private int GetPeopleCount()
        {
            return People.Count;
        }

        /// <summary>
        /// Reads the count afresh on each access and hands it to GlobalHelper to pick the legend
        /// text.
        /// </summary>
        private string GetPeopleCountLegend()
        {
            var peopleCount = GetPeopleCount();

            return GlobalHelper.GetLegendForCountOfAttendies(peopleCount);
        }

        /// <summary>
        /// The null check is needed because raising an event with no subscribers would throw.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged is not null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
