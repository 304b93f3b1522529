/*
 * Describes one tournament category: its age and weight bounds, its sportsmen and those of its
 * direct subcategories, and the bracket drawn for it. Display strings are computed on every read
 * from the stored numbers. Weights are integers divided by 1000 for display in кг., and names are
 * built by GlobalHelper. Five UI properties raise PropertyChanged when set, and the rest are plain
 * auto-properties. A private check walks BracketsInfo by execution schema to tell whether every
 * required bout has a PersonId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;

namespace TournamentAssistant.Core.Models
{
    public class TournamentCategory : INotifyPropertyChanged
    {
        public Guid Id { get; set; }
        public Guid TournamentId { get; set; }
        public Guid? ParentCategoryId { get; set; }
        public Gender Gender { get; set; }
        public string Name { get; set; }
        public int MinAge { get; set; }
        public int MaxAge { get; set; }
        public int AgeCategory { get; set; }

        public int MinWeight { get; set; }
        public int MaxWeight { get; set; }

        public int? TournamentYear { get; set; }
        public bool? TournamentYearBasedAge { get; set; }
        /// <summary>
        /// Rebuilt by GlobalHelper.CompositeCategoryName on every read, with no caching.
        /// </summary>
        public string ExtendedDisplayName => GlobalHelper.CompositeCategoryName(this, true, true, false, 0);
        /// <summary>
        /// Example: MinAge 12 and MaxAge 13 give "12-13".
        /// </summary>
        public string AgeRange => $"{MinAge}-{MaxAge}";
        public string WeightRange => GetWeightRange();
        public int Order { get; set; }
        /// <summary>
        /// Returns a delegate rather than a string, so the caller supplies the year-based-age flag
        /// and the tournament year when displaying, and each call builds the name again.
        /// </summary>
        public Func<bool, int, string> DisplayName => (yearBasedAge, tournamentYear) => GlobalHelper.CompositeCategoryName(this, false, true, yearBasedAge, tournamentYear);

        public string GetWeightRange()
        {
            // A MaxWeight of 1000000 or more shows MinWeight with a plus instead, e.g. MinWeight
            // 80000 gives "80 + кг.".
            if (MaxWeight >= 1000000)
            {
                // Example: MinWeight 92005 gives "92.005 + кг.", since the :000 format pads the
                // remainder 5 to three digits.
                if (MinWeight % 1000 != 0)
                    return $"{Math.Truncate((double) (MinWeight / 1000))}.{MinWeight % 1000:000} + кг.";
                return $"{Math.Truncate((double) (MinWeight / 1000))} + кг.";
            }

            // A remainder is printed after a dot in three digits, e.g. 52050 gives "52.050 кг.".
            if (MaxWeight % 1000 != 0)
                return $"{Math.Truncate((double) (MaxWeight / 1000))}.{MaxWeight % 1000:000} кг.";
            // Exact multiples of 1000 drop the decimal part, e.g. 60000 gives "60 кг.".
            return $"{Math.Truncate((double) (MaxWeight / 1000))} кг.";
        }

        #region Sport

        public List<Sportsman> People { get; set; } = new List<Sportsman>();
        public int? GroupNumber { get; set; }
        public string GroupLetter { get; set; }
        public int PeopleCount => GetPeopleCount();
        public string PeopleCountLegend => GetPeopleCountLegend();

        public bool IsDirty { get; set; }
        public Guid WeightCategoryId { get; set; }

        #endregion

        #region Structure scheme

        public List<TournamentCategory> SubCategories { get; set; } = new List<TournamentCategory>();

        #endregion

        #region UI
        /// <summary>
        /// Only the five properties in this region raise PropertyChanged, and each setter raises it
        /// even when the new value equals the old one.
        /// </summary>
        private bool _confirmed;
        public bool Confirmed
        {
            get => _confirmed;
            set
            {
                _confirmed = value;
                OnPropertyChanged("Confirmed");
            }
        }

        private BracketsInfo _bracketsInfo;
        public BracketsInfo BracketsInfo
        {
            get => _bracketsInfo;
            set
            {
                _bracketsInfo = value;
                OnPropertyChanged("BracketsInfo");
            }
        }

        private bool _isReady;
        public bool IsReady
        {
            get => _isReady;
            set
            {
                _isReady = value;
                OnPropertyChanged("IsReady");
            }
        }

        private int _area;
        public int Area
        {
            get => _area;
            set
            {
                _area = value;
                OnPropertyChanged("Area");
            }
        }

        private bool _isHighlighted;
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                OnPropertyChanged("IsHighlighted");
            }
        }

        #endregion

        #region UI
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Counts People plus the People of direct SubCategories only, with no deeper nesting; e.g.
        /// 3 own sportsmen and subcategories of 2 and 4 give 9.
        /// </summary>
        private int GetPeopleCount()
        {
            return People.Count + SubCategories.Sum(s => s.People.Count);
        }
        private string GetPeopleCountLegend()
        {
            return GlobalHelper.GetLegendForCountOfAttendies(GetPeopleCount());
        }

        /// <summary>
        /// Returns true only when every bout the schema needs has a non-empty PersonId; a null
        /// BracketsInfo gives false.
        /// </summary>
        private bool CheckCategory()
        {
            bool result = false;
            if (BracketsInfo != null)
            {
                // The default label comes before two cases, but C# chooses a case by value, so
                // default handles only schemas other than the three named ones.
                switch (BracketsInfo.ExecutionSchema)
                {
                    case ExecutionSchema.RoundRobin:
                        result = BracketsInfo.RoundRobin != null &&
                                 BracketsInfo.RoundRobin.Rounds.All(r => r.Pair.PersonId != Guid.Empty);
                        break;
                    default:
                        result = BracketsInfo.Main != null && BracketsInfo.Main.PersonId != Guid.Empty;
                        // Each extra round must be non-null with a non-empty Brackets.PersonId,
                        // and one failure keeps result false for the rest of the loop.
                        foreach (var extraRound in BracketsInfo.ExtraRounds)
                        {
                            result = result && extraRound != null && extraRound.Brackets.PersonId != Guid.Empty;
                        }
                        break;
                    case ExecutionSchema.SingleEliminationOneThirdPlace:
                        result = BracketsInfo.Main != null && BracketsInfo.Main.PersonId != Guid.Empty;

                        // With more than three sportsmen exactly one extra round is also required;
                        // e.g. 4 sportsmen need ExtraRounds.Count == 1, while 3 need only Main.
                        if (BracketsInfo.SportsmenInfo.Count > 3)
                        {
                            result = result && BracketsInfo.ExtraRounds != null &&
                                     BracketsInfo.ExtraRounds.Count == 1 &&
                                     BracketsInfo.ExtraRounds[0].Brackets.PersonId != Guid.Empty;
                        }

                        break;
                    // This schema checks Main alone and ignores ExtraRounds.
                    case ExecutionSchema.SingleEliminationTwoThirdPlaces:
                        result = BracketsInfo.Main != null && BracketsInfo.Main.PersonId != Guid.Empty;
                        break;
                }
            }

            return result;
        }
    }

}
