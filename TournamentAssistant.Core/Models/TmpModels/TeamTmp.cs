/*
 * Plain record of a team's Id, tournament Id, names, city and SyncId, with no logic of its own.
 */
using System;

namespace TournamentAssistant.Core.Models.TmpModels
{
    public class TeamTmp
    {
        public Guid Id { get; set; }
        public Guid TournamentId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string City { get; set; }
        public Guid SyncId { get; set; }
    }
}
