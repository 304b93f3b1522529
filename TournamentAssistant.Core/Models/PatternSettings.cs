/*
 * Holds per-tournament pattern options. A new instance starts with the brackets execution type on,
 * standard seeding, five judges, and score judging summed; the other three flags default to false.
 */
using TournamentAssistant.Core.Enums;
using System;

namespace TournamentAssistant.Core.Models
{
    public class PatternSettings
    {
        public Guid Id { get; set; }
        public Guid TournamentId { get; set; }
        public bool UseIndividualSequence { get; set; }
        public bool UseExtraRound { get; set; }
        public bool UseAccuracyResults { get; set; }

        public bool UseBracketsExecutionType { get; set; } = true;
        public BracketGenerationType DefaultBracketGenerationType { get; set; } = BracketGenerationType.StandardSeeding;
        public int JudgeCount { get; set; } = 5;
        public bool UseScoreJudgingPrinciple { get; set; } = true;
        public bool UseScoreAsSum { get; set; } = true;
    }
}
