/*
 * Stores a round-robin's attendees and its scheduled pairs, each pair tagged with a round number.
 */
using System;
using System.Collections.Generic;

namespace TournamentAssistant.Core.Models
{
    [Serializable]
    public class RoundRobin
    {
        public List<RoundRobinAttendie> Attendies { get; set; }

        public List<RoundRobinPair> Rounds { get; set; }
    }
}
