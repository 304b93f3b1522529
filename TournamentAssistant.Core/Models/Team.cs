/*
 * Describes a team with its representatives, and counts members and sportsmen on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TournamentAssistant.Core.Models
{
    public class Team : ICloneable
    {
        public Guid Id { get; set; }
        public List<TeamRepresentitive> TeamMembers { get; set; } = new List<TeamRepresentitive>();
        public Guid TournamentId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string City { get; set; }
        public Guid SyncId { get; set; }

        public int MembersCount => TeamMembers.Count;

        /// <summary>
        /// Flattens the sportsmen of all representatives; a null Sportsmen list on any member
        /// throws.
        /// </summary>
        public int SportsmenCount => TeamMembers.SelectMany(m => m.Sportsmen).Count();

        /// <summary>
        /// Shallow copy: the clone shares the TeamMembers list with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
