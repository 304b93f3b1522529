/*
 * Records one status value for a team representative, linked by CoachId; a representative may have
 * several, reachable through its Statuses collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TournamentAssistant.Core.Entities
{
    public class MemberStatusEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid CoachId { get; set; }

        [ForeignKey("CoachId")]
        public virtual TeamRepresentitiveEntity Coach { get; set; }

        public Enums.MemberStatus Status { get; set; }
    }


}
