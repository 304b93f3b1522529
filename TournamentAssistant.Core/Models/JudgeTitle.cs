/*
 * Describes one judge title of a tournament with its order and required flag. Clone returns a
 * shallow MemberwiseClone, so setting properties on the copy leaves the original unchanged.
 */
using System;

using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Models
{
    public class JudgeTitle: ICloneable
    {
        public Guid Id { get; set; }
        
        public Guid TournamentId { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public GroundJuryStatus Code { get; set; }

        public bool Required { get; set; }

        public int Order { get; set; }

        public Guid SyncId { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
