/*
 * Links a sportsman Id to an old and a new coach Id, and holds data only.
 */
using System;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Models.TmpModels
{
    public class SportsmanTmp
    {
        public Guid Id { get; set; }
        public Guid NewCoachId { get; set; }
        public Guid OldCoachId { get; set; }
    }
}
