/*
 * Pairs a team representative's names and description with an old and a new team Id and a SyncId,
 * and holds data only, with no logic.
 */
using System;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Models.TmpModels
{
    public class TeamRepresentitiveTmp
    {
        public Guid Id { get; set; }
        public Guid OldTeamId { get; set; }
        public Guid NewTeamId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Description { get; set; }
        public Guid SyncId { get; set; }
    }
}
