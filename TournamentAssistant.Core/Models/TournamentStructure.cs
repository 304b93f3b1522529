/*
 * Describes an age group of a tournament and builds its display name from the age bounds and the
 * tournament year.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    public class TournamentStructure : ICloneable
    {
        public Guid Id { get; set; }
        public Guid TournamentId { get; set; }
        public string Name { get; set; }
        public int MinAge { get; set; }
        public int MaxAge { get; set; }
        public string ExtraInfo { get; set; }
        public bool YearBased { get; set; }
        public DateTime TournamentDate { get; set; }

        public string DisplayName => CompositeName(YearBased, TournamentDate.Year);

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Returns just Name when either bound is zero; otherwise it appends the age range in
        /// years. When YearBased is set and the year is positive, birth years replace the range:
        /// for tournament year Y, MinAge 10 and MaxAge 12 give Y-12 to Y-10, with the older bound
        /// first.
        /// </summary>
        private string CompositeName(bool yearBasedAge, int tournamentYear)
        {
            if (MinAge == 0 || MaxAge == 0)
            {
                return Name;
            }
            var suffix = $"{MinAge}-{MaxAge} лет";

            if (YearBased && tournamentYear > 0)
            {
                var yearMax = tournamentYear - MaxAge;
                var yearMin = tournamentYear - MinAge;
                suffix = $"Года рождения: {yearMax}-{yearMin}";
            }
            return $"{Name} ({suffix})";
        }
    }
}
