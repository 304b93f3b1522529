/*
 * Entity Framework entity that attaches a GroundJuryStatus to a tournament staff member through
 * the required StaffId foreign key, with an integer Order for sorting.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Entities
{
    public class StaffStatusEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid StaffId { get; set; }

        [ForeignKey("StaffId")]
        public virtual TournamentStaffEntity Staff { get; set; }

        public GroundJuryStatus Status { get; set; }

        public int Order { get; set; }
    }
}
