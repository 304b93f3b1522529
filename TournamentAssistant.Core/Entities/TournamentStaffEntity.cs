/*
 * Records a person on a tournament's staff, with name parts, city, a weighing flag and roles kept
 * as one free-text string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class TournamentStaffEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TournamentId { get; set; }

        [ForeignKey("TournamentId")]
        public virtual TournamentEntity Tournament { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        [Required]
        public string LastName { get; set; }

        public bool IsOnWeighing { get; set; }

        public string City { get; set; }

        public string ExtraInfo { get; set; }

        public string Roles { get; set; }

        public Guid SyncId { get; set; }

        /// <summary>
        /// Unlike the full-name helpers used by sportsmen and representatives, this calls GetName
        /// with first and last name only, so MiddleName never appears.
        /// </summary>
        public string ShortName => Helpers.GlobalHelper.GetName(FirstName, LastName);

    }


}
