/*
 * Entity Framework entity that ties a round to a tournament pattern category through a required
 * foreign key Guid and holds a collection of sportsman entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TournamentAssistant.Core.Entities
{
    public class CompetitionRoundEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentPatternCategoryId { get; set; }

        [ForeignKey("TournamentPatternCategoryId")]
        public virtual TournamentPatternCategoryEntity TournamentPatternCategory { get; set; }

        /// <summary>
        /// Marked virtual so EF can lazy-load it; nothing here creates the collection, so it can be
        /// null on a newly constructed instance.
        /// </summary>
        public virtual ICollection<SportsmanEntity> Athletes { get; set; }
    }
}
