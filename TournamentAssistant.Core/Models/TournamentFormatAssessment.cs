/*
 * Links a sportsman to one competition format with separate active and confirmed flags, which
 * Sportsman reads for its participation summaries. Clone is shallow.
 */
using TournamentAssistant.Core.Enums;
using System;

namespace TournamentAssistant.Core.Models
{
    public class TournamentFormatAssessment : ICloneable
    {
        public Guid Id { get; set; }
        public Guid SportsmanId { get; set; }
        public FormatAssessment FormatAssessment { get; set; }

        public bool IsActive { get; set; }
        public bool Confirmed { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
