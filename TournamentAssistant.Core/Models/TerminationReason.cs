/*
 * Holds one per-tournament termination reason entry with names, a code, an optional score and an
 * order. Clone gives a shallow copy.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    public class TerminationReason : ICloneable
    {
        public Guid Id { get; set; }
        public Guid TournamentId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Code { get; set; }
        public int? Score { get; set; }
        public int Order { get; set; }
        public Guid SyncId { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
