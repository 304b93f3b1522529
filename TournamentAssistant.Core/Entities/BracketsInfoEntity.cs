/*
 * Entity Framework entity for one bracket record, linked to a tournament category by a required,
 * indexed Guid. It holds an execution schema value, four binary bracket blobs and a confirmation
 * flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Entities
{
    public class BracketsInfoEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [Index]
        public Guid TournamentCategoryId { get; set; }

        [ForeignKey("TournamentCategoryId")]
        public virtual TournamentCategoryEntity TournamentCategory { get; set; }

        public ExecutionSchema ExecutionSchema { get; set; }

        /// <summary>
        /// Main, Loosers, RoundRobin and ThirdPlace are raw byte arrays, and this entity does
        /// nothing to interpret their contents.
        /// </summary>
        public byte[] Main { get; set; }

        public byte[] Loosers { get; set; }

        public byte[] RoundRobin { get; set; }

        public byte[] ThirdPlace { get; set; }

        public bool Confirmed { get; set; }
    }
}
