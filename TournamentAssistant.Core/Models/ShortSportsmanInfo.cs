/*
 * A serializable flat summary of a sportsman in which the descriptive fields, including Age and
 * Weight, are kept as strings.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    [Serializable]
    public class ShortSportsmanInfo 
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Team { get; set; }
        public string Coach { get; set; }
        public string Age { get; set; }
        public string Rang { get; set; }
        public string SubRang { get; set; }
        public string Weight { get; set; }
        public string ExtraCoach { get; set; }
        public string City { get; set; }
        public string School { get; set; }

        /// <summary>
        /// Fights and wins are bytes, so they run from 0 to 255. The Pattern-prefixed fields hold
        /// the same kind of results for the pattern category, kept apart from the fight ones.
        /// </summary>
        public byte Fights { get; set; }
        public byte Wins { get; set; }

        public int Place { get; set; }
        public double Score { get; set; }

        public int PlaceInPatternCategory { get; set; }
        public byte PatternFights { get; set; }
        public byte PatternWins { get; set; }
        public double PatternScore { get; set; }
        public int SortitionNumber { get; set; }
        public int ManualSortition { get; set; }
        public int ContinuousNumber { get; set; }
    }
}
