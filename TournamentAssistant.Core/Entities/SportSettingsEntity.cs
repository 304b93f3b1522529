/*
 * Entity Framework entity that stores named sport settings as plain strings; only Name is
 * required, and both range values are kept as text that is not parsed here.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TournamentAssistant.Core.Entities
{
    public class SportSettingsEntity
    {
        [Key]
        public Guid Id { get; set; }
        [Required]
        public string Name { get; set; }
        public string RingName { get; set; }
        public string TechQualificationName { get; set; }
        public string TechQualificationRange { get; set; }
        public string SportQualificationName { get; set; }
        public string SportQualificationRange { get; set; }
    }
}
