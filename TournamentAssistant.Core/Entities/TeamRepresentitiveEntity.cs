/*
 * Models a representative of a team, referenced as coach by sportsmen and member statuses through
 * their CoachId; the two collections here are the other ends of those links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TournamentAssistant.Core.Entities
{
    public class TeamRepresentitiveEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid TeamId { get; set; }

        [ForeignKey("TeamId")]
        public virtual TeamEntity Team { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        [Required]
        public string LastName { get; set; }

        public string Description { get; set; }

        public virtual ICollection<MemberStatusEntity> Statuses { get; set; }

        public virtual ICollection<SportsmanEntity> Sportsmen { get; set; }

        public string FullName => Helpers.GlobalHelper.GetFullName(FirstName, MiddleName, LastName);

        public string ShortName => Helpers.GlobalHelper.GetShortName(FirstName, MiddleName, LastName);

        /// <summary>
        /// Reads the city from the related team, so Team must be loaded or lazily loadable; a null
        /// Team throws.
        /// </summary>
        public string City => Team.City;
    }
}
