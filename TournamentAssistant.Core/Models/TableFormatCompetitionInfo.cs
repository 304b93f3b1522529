/*
 * Holds the rounds of a table-format category, each listing its athletes' summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TournamentAssistant.Core.Models
{
    [Serializable]
    public class TableFormatCompetitionInfo
    {
        public Guid TournamentCategoryId { get; set; }

        public List<CompetitionRound> Rounds { get; set; } = new List<CompetitionRound>();
    }

    [Serializable]
    public class CompetitionRound
    {
        public int RoundNumber { get; set; }
        /// <summary>
        /// True once every athlete has a positive score. A round with no athletes counts as
        /// completed, and any zero score keeps it open.
        /// </summary>
        public bool IsCompleted => Athletes.All(a => a.Score > 0);
        public bool IsCollapsed { get; set; }
        public List<ShortSportsmanInfo> Athletes { get; set; } = new List<ShortSportsmanInfo>();
    }
}
