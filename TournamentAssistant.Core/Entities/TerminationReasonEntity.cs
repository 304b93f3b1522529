/*
 * Lists one termination reason belonging to a tournament, with optional short name and code. Score
 * is nullable, so a reason can carry no score at all, while Order is always stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class TerminationReasonEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        [Required]
        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Code { get; set; }

        public int? Score { get; set; }

        public int Order { get; set; }

        public Guid SyncId { get; set; }
    }


   
}
