/*
 * Stores a tournament's bracket data as four binary blobs plus a consolidation flag.
 * TournamentEntity has no collection pointing here, so rows are reached through the context's
 * TournamentSchemas set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TournamentAssistant.Core.Entities
{
    public class TournamentSchemaEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        public byte[] WinnersBrackets { get; set; }

        public byte[] LozersBrackets { get; set; }

        public byte[] RoundRobin { get; set; }

        public byte[] ThirdPlace { get; set; }

        public bool IsConsolidated { get; set; }
    }


}
