/*
 * Describes a team representative with their statuses and the sportsmen under them. Name and
 * status strings are derived again on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Helpers.Extensions;

namespace TournamentAssistant.Core.Models
{
    public class TeamRepresentitive : ICloneable
    {
        public Guid Id { get; set; }
        public Guid TeamId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }

        public List<MemberStatus> Statuses { get; set; } = new List<MemberStatus>();
        public List<Sportsman> Sportsmen { get; set; } = new List<Sportsman>();
        public string Description { get; set; }

        public string FullName => GlobalHelper.GetFullName(FirstName, MiddleName, LastName);
        public string ShortName => GlobalHelper.GetShortName(FirstName, MiddleName, LastName);
        public string StatusesString => GetStatusesAsString();

        /// <summary>
        /// Maps each status through the Description extension and joins them with a bare comma, so
        /// two statuses give "A,B". An empty list yields an empty string.
        /// </summary>
        private string GetStatusesAsString()
        {
            var statuses = Statuses.Select(s => s.Description()).ToArray();
            return string.Join(",", statuses);
        }

        /// <summary>
        /// Shallow copy: the clone shares the Statuses and Sportsmen lists with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
