using System;
using System.Collections.Generic;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Models
{
    /// <summary>
    /// Информация о сетке поединков, сформированной по жеребьевке
    /// </summary>
    [Serializable]
    public class BracketsInfo
    {
        public Guid TournamentCategoryId { get; set; }
        public ExecutionSchema ExecutionSchema { get; set; }
        public TournamentPair Main { get; set; }
        public RoundRobin RoundRobin { get; set; }
        /// <summary>
        /// Спортсмен(ы) прошедшие в доп. поединок.
        /// </summary>
        public List<ExtraRound> ExtraRounds { get; set; }

        /// <summary>
        /// This flag lives apart from TournamentCategory.Confirmed. Both are separate values.
        /// </summary>
        public bool Confirmed { get; set; }
        /// <summary>
        /// Initialised empty, so Count can be read without a null check.
        /// </summary>
        public List<ShortSportsmanInfo> SportsmenInfo { get; set; } = new List<ShortSportsmanInfo>();
        public int TabIndex { get; set; }
    }
    /// <summary>
    /// Информация о дополнительном раунде
    /// </summary>
    [Serializable]
    public class ExtraRound
    {
        public TournamentPair Brackets { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// When true, the round is meant to come before the final rather than after it.
        /// </summary>
        public bool OrderBeforeFinal { get; set; }
        public string HeaderText { get; set; }
    }
}
