/*
 * Defines a weight category of a tournament, bounded by gender and age. The age bounds are kept
 * twice, as integer MinAge and MaxAge and as the text AgeRange. The weight bounds exist only as
 * the required text WeightRange, which nothing here parses.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class WeightCategoryEntity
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
        public Enums.Gender Gender { get; set; }

        [Required]
        public int MinAge { get; set; }

        [Required]
        public int MaxAge { get; set; }

        public string AgeRange { get; set; }

        [Required]
        public int AgeCategory { get; set; }

        [Required]
        public string WeightRange { get; set; }

        public Guid SyncId { get; set; }
    }


}
