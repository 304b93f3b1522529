/*
 * Links one sportsman, required through SportsmanId, to a format assessment value with IsActive
 * and Confirmed flags; a sportsman can have several, gathered in its TournamentFormatAssessments
 * collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class TournamentFormatAssessmentEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid SportsmanId { get; set; }

        [ForeignKey("SportsmanId")]
        public virtual SportsmanEntity Sportsman { get; set; }

        public Enums.FormatAssessment FormatAssessment { get; set; }

        public bool IsActive { get; set; }

        public bool Confirmed { get; set; }
    }



}
