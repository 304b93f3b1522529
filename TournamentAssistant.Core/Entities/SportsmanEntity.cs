/*
 * Models one registered athlete. Every sportsman belongs to a coach, and through the coach to a
 * team. It may be placed independently in a tournament category, a pattern category and a
 * competition round through three optional foreign keys. Each placement has its own set of place,
 * fight, win and score fields, so both standings are stored side by side on one row. The name
 * properties at the end are computed from the stored name parts and have no setters, so EF does
 * not map them to columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace TournamentAssistant.Core.Entities
{
    public class SportsmanEntity
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public Guid CoachId { get; set; }

        [ForeignKey("CoachId")]
        public virtual TeamRepresentitiveEntity Coach { get; set; }


        public string IdentityNumber { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        [Required]
        public string LastName { get; set; }

        [Required]
        public Enums.Gender Gender { get; set; }

        [Required]
        public DateTime DateOfBirth { get; set; }

        public int CurrentWeight { get; set; }

        public string Rang { get; set; }

        public string SubRang { get; set; }

        public string ExtraCoach { get; set; }

        public string City { get; set; }

        public string School { get; set; }

        /// <summary>
        /// Starts at -1 rather than 0 on a new object; a row loaded from the database carries its
        /// stored value instead.
        /// </summary>
        public int SportQualificationValue { get; set; } = -1;

        public int TechQualificationValue { get; set; } = -1;
        
        public bool Confirmed { get; set; }

        public int ContiniousNumber { get; set; }

        public int ManualSortition { get; set; }

        /// <summary>
        /// This byte field and the byte counters below hold only 0 to 255 and map to tinyint
        /// columns.
        /// </summary>
        public byte SortitionNumber { get; set; }

        /// <summary>
        /// Nullable, so a sportsman can exist without a category; [Index] adds a non-unique
        /// database index on the column.
        /// </summary>
        [Index]
        public Guid? TournamentCategoryId { get; set; }

        [ForeignKey("TournamentCategoryId")]
        public virtual TournamentCategoryEntity TournamentCategory { get; set; }

        public bool IsMovedToCategory { get; set; }

        public byte PlaceInCategory { get; set; }

        public string PlaceAlfaNumeric { get; set; }

        public byte Fights { get; set; }

        public byte Wins { get; set; }

        public double Score { get; set; }

        public Guid SyncId { get; set; }


        public bool InFights { get; set; }

        public bool InPatterns { get; set; }

        public virtual ICollection<TournamentFormatAssessmentEntity> TournamentFormatAssessments { get; set; }

        [Index]
        public Guid? TournamentPatternCategoryId { get; set; }

        [ForeignKey("TournamentPatternCategoryId")]
        public virtual TournamentPatternCategoryEntity TournamentPatternCategory { get; set; }

        public bool IsMovedToPatternCategory { get; set; }

        public byte PlaceInPatternCategory { get; set; }

        public string PatternPlaceAlfaNumeric { get; set; }

        public byte PatternFights { get; set; }

        public byte PatternWins { get; set; }

        public double PatternScore { get; set; }


        /// <summary>
        /// Optional link to a competition round; the ForeignKey attribute below ties the navigation
        /// to this differently named key.
        /// </summary>
        public Guid? CompetitionRoundEntityId { get; set; }

        [ForeignKey("CompetitionRoundEntityId")]
        public virtual CompetitionRoundEntity CompetitionRound { get; set; }

        public string FullName => Helpers.GlobalHelper.GetFullName(FirstName, MiddleName, LastName);

        public string ShortName => Helpers.GlobalHelper.GetShortName(FirstName, MiddleName, LastName);

        public string FullNameWithoutMiddleName => Helpers.GlobalHelper.GetFullName(FirstName, null, LastName);
    }



}
