/*
 * Records one pair's outcome: winner, completion, reason and appeal. [Serializable] lets runtime
 * serializers that require the attribute write it.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    [Serializable]
    public class PairExecutionResult
    {
        public Guid WinnerId { get; set; }

        public bool IsCompleted { get; set; }

        public string Reason { get; set; }

        public string ReasonCode { get; set; }

        public bool IsAppealed { get; set; }

        public string AppealReason { get; set; }
    }
}
