/*
 * Holds per-tournament switches for pattern competitions, tied to a tournament by TournamentId.
 * Since TournamentEntity.PatternSettings is a collection, the model allows more than one row per
 * tournament.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TournamentAssistant.Core.Entities
{
    public class PatternSettingsEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        public bool UseIndividualSequence { get; set; }

        public Enums.BracketGenerationType DefaultBracketGenerationType { get; set; }

        public bool UseExtraRound { get; set; }

        public bool UseAccuracyResults { get; set; }

        /// <summary>
        /// These initializers apply only to new objects; when EF loads a row it overwrites them
        /// with the stored values.
        /// </summary>
        public bool UseBracketsExecutionType { get; set; } = true;

        public bool UseScoreAsSum { get; set; }

        public int JudgeCount { get; set; } = 5;

        public bool UseScoreJudgingPrinciple { get; set; } = true;
    }
}
