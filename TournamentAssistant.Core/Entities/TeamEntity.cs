/*
 * Stores a team entered in one tournament; its representatives point back through TeamId and
 * appear in TeamMembers. [Required] makes Name and ShortName non-null columns, and EF validation
 * on save rejects null, empty or whitespace values for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class TeamEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string ShortName { get; set; }

        public string City { get; set; }

        public Guid SyncId { get; set; }

        public virtual ICollection<TeamRepresentitiveEntity> TeamMembers { get; set; }
    }


}
