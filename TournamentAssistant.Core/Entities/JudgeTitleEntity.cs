/*
 * Entity Framework entity for a judge title within one tournament, with a required name, an
 * optional short name, a GroundJuryStatus code, a required flag, a sort order and a separate
 * SyncId Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Entities
{
    public class JudgeTitleEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        /// <summary>
        /// [Required] makes EF map Name as a non-null column and fail validation when it is null.
        /// </summary>
        [Required]
        public string Name { get; set; }

        public string ShortName { get; set; }
        
        public GroundJuryStatus Code { get; set; }

        public bool Required { get; set; }

        public int Order { get; set; }

        public Guid SyncId { get; set; }
    }
}
