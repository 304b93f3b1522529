/*
 * Ties a TournamentPair to the round-robin round number it belongs to.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    [Serializable]
    public class RoundRobinPair
    {
        public int Round { get; set; }
        public TournamentPair Pair { get; set; }
    }
}
