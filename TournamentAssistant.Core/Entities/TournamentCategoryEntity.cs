/*
 * Describes a category of a tournament bounded by gender, age and weight, to which sportsmen are
 * assigned through People. Categories can nest, with ParentCategoryId pointing upward and
 * SubCategories holding the children. The unbounded binary columns keep execution-schema data
 * whose layout is set by the code that writes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class TournamentCategoryEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        /// <summary>
        /// A plain Guid with no navigation, so the model declares no database relationship to the
        /// weight categories for it.
        /// </summary>
        public Guid WeightCategoryId { get; set; }

        /// <summary>
        /// Nullable, so top-level categories have no parent.
        /// </summary>
        public Guid? ParentCategoryId { get; set; }

        [ForeignKey("ParentCategoryId")]
        public virtual TournamentCategoryEntity ParentCategory { get; set; }

        [Required]
        public Enums.Gender Gender { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public int MinAge { get; set; }

        [Required]
        public int MaxAge { get; set; }

        [Required]
        public int AgeCategory { get; set; }

        [Required]
        public int MinWeight { get; set; }

        [Required]
        public int MaxWeight { get; set; }

        public int? GroupNumber { get; set; }

        public string GroupLetter { get; set; }

        public Enums.ExecutionSchema ExecutionSchema { get; set; }

        [MaxLength]
        public byte[] Main { get; set; } 

        [MaxLength]
        public byte[] RoundRobin { get; set; }

        [MaxLength]
        public byte[] ExtraRounds { get; set; }

        public bool Confirmed { get; set; }

        public int Area { get; set; }

        public virtual ICollection<SportsmanEntity> People { get; set; }

        public virtual ICollection<TournamentCategoryEntity> SubCategories { get; set; }
    }



}
