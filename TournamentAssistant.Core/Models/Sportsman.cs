/*
 * Models an athlete with personal data, combat-category and pattern-category placement, and
 * participation per format. Display names come from GlobalHelper. The participation summaries
 * derive from TournamentFormatAssessments. ClearCategoryInfo resets the combat placement fields,
 * and Clone gives a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;

namespace TournamentAssistant.Core.Models
{
    public class Sportsman : ICloneable
    {
        public Guid Id { get; set; }
        public Guid CoachId { get; set; }
        public string IdentityNumber { get; set; }
        public string FIO { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public Gender Gender { get; set; }
        public DateTime DateOfBirth { get; set; }
        public int CurrentWeight { get; set; }
        public string Rang { get; set; }
        public string SubRang { get; set; }
        public bool Confirmed { get; set; }
        public int Age { get; set; }
        public int? Rating { get; set; }
        public string Coach { get; set; }
        public string ExtraCoach { get; set; }
        public string City { get; set; }
        public string School { get; set; }
        public int ContiniousNumber { get; set; }
        public int ManualSortition { get; set; }
        /// <summary>
        /// SortitionNumber is a byte (0 to 255), while ManualSortition and ContiniousNumber are
        /// ints.
        /// </summary>
        public byte SortitionNumber { get; set; }
        public Guid? TournamentCategoryId { get; set; }
        public string TournamentCategory { get; set; }
        public bool IsMovedToCategory { get; set; }
        public byte PlaceInCategory { get; set; }
        public string PlaceAlfaNumeric { get; set; }
        public byte Fights { get; set; }
        public byte Wins { get; set; }
        /// <summary>
        /// True when every assessment is active, and also when the list is empty. It checks
        /// IsActive, not Confirmed, and a null list throws.
        /// </summary>
        public bool AllFormatsConfirmed => TournamentFormatAssessments.All(f => f.IsActive);

        public bool InFights { get; set; }
        public bool InPatterns { get; set; }
        public bool InFightsConfirmed { get; set; }
        public bool InPatternsConfirmed { get; set; }
        /// <summary>
        /// Exclusive-or: true when the athlete is in exactly one of fights or patterns, false for
        /// both or neither.
        /// </summary>
        public bool IsExclusiveParticipation => InFights ^ InPatterns;

        public bool IsMovedToPatternCategory { get; set; }
        public string TournamentPatternCategory { get; set; }
        public Guid? TournamentPatternCategoryId { get; set; }
        public byte PlaceInPatternCategory { get; set; }
        public string PatternPlaceAlfaNumeric { get; set; }
        public byte PatternFights { get; set; }
        public byte PatternWins { get; set; }

        /// <summary>
        /// The default -1 for an unset qualification equals what SportSettings.GetKeyByValue
        /// returns when nothing matches.
        /// </summary>
        public int SportQualificationValue { get; set; } = -1;
        public int TechQualificationValue { get; set; } = -1;

        public string FullName => GlobalHelper.GetFullName(FirstName, MiddleName, LastName);
        public string ShortName => GlobalHelper.GetShortName(FirstName, MiddleName, LastName);
        public string ExtraCoachShortName => GlobalHelper.GetShortNameFromString(ExtraCoach);
        public MemberStatus Status => MemberStatus.Sportsman;

        public List<TournamentFormatAssessment> TournamentFormatAssessments { get; set; } = new List<TournamentFormatAssessment>();

        public string FormatAssessmentsDescription
        {
            get
            {
                // Guards against a null or empty list first. The result joins the descriptions of
                // active assessments with ", " and drops empty descriptions, so two active formats
                // give "A, B".
                if (TournamentFormatAssessments is not null && TournamentFormatAssessments.ToArray().Any())
                {
                    return string.Join(", ", TournamentFormatAssessments.Where(f => f.IsActive).Select(tfa => EnumHelper.GetEnumDescription(tfa.FormatAssessment)).Where(desc => !string.IsNullOrEmpty(desc)));
                }

                return string.Empty;
            }
        }

        public string TeamName { get; set; }

        /// <summary>
        /// Property initializers run before the constructor body, so these queries see the new
        /// empty assessment list and all four flags start false. The flags are plain properties and
        /// do not follow later changes to the list.
        /// </summary>
        public Sportsman()
        {
            InFights = TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.IsActive) != null;
            InPatterns = TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual && a.IsActive) != null;
            InFightsConfirmed = TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.Confirmed) != null;
            InPatternsConfirmed = TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.PatternIndividual && a.Confirmed) != null;
        }

        /// <summary>
        /// Resets only the combat-category placement. The pattern-category fields and the
        /// TournamentCategory name are left unchanged.
        /// </summary>
        public void ClearCategoryInfo()
        {
            TournamentCategoryId = null;
            ContiniousNumber = 0;
            SortitionNumber = 0;
            ManualSortition = 0;
            IsMovedToCategory = false;
            PlaceInCategory = 0;
            PlaceAlfaNumeric = string.Empty;
            Fights = 0;
            Wins = 0;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same TournamentFormatAssessments
        /// list.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
