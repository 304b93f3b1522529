/*
 * Describes a pattern category of a tournament, bounded by gender, age and a qualification range
 * whose kind QualificationType names. Sportsmen join it through People, and its competition rounds
 * sit in Rounds. Unlike the weight-based category, it has no parent link and stores only Main and
 * ExtraRounds as unbounded binary data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class TournamentPatternCategoryEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        [Required]
        public Enums.Gender Gender { get; set; }

        [Required]
        public string Name { get; set; }

        public string ExtraInfo { get; set; }

        [Required]
        public int MinAge { get; set; }

        [Required]
        public int MaxAge { get; set; }

        [Required]
        public int AgeCategory { get; set; }

        [Required]
        public Enums.QualificationType QualificationType { get; set; }

        [Required]
        public int MinValue { get; set; }

        /// <summary>
        /// Not marked [Required] like MinValue, but as an int it is still a non-null column that
        /// defaults to 0.
        /// </summary>
        public int MaxValue { get; set; }

        public Enums.ExecutionSchema ExecutionSchema { get; set; }

        [MaxLength]
        public byte[] Main { get; set; }

        [MaxLength]
        public byte[] ExtraRounds { get; set; }

        public bool Confirmed { get; set; }

        public int Area { get; set; }

        public bool IsBracketsExecutionType { get; set; }

        public virtual ICollection<SportsmanEntity> People { get; set; }

        public virtual ICollection<CompetitionRoundEntity> Rounds { get; set; }
    }
}
