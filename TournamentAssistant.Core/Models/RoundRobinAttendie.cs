/*
 * Records one round-robin participant by tournament person id, with sortition number, wins (a
 * byte, 0 to 255) and place.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    [Serializable]
    public class RoundRobinAttendie
    {
        public Guid TournamentPersonId { get; set; }
        public int SortitionNumber { get; set; }
        public byte Wins { get; set; }
        public int Place { get; set; }
    }
}
