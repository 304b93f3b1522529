/*
 * Stores a named age band of a tournament with its own YearBased flag and TournamentDate. Both are
 * kept per row, and nothing here ties them to the tournament's StartDate or YearBasedAge.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class TournamentStructureEntity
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
        public int MinAge { get; set; }

        [Required]
        public int MaxAge { get; set; }

        public bool YearBased { get; set; }

        public DateTime TournamentDate { get; set; }

        public string ExtraInfo { get; set; }
    }
}
