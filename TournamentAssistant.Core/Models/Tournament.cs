/*
 * Extends BaseTournamentInfo with the tournament's categories, teams, staff, age structures,
 * format flags and signature settings. It also exposes read-only description strings derived from
 * single settings: YearBasedAge, AllAreasContiniousOrder and UseManualSortition each pick between
 * two fixed Russian texts. The bracket text is rebuilt from BracketGenerationType on every read.
 */
using TournamentAssistant.Core.Enums;
using System;
using System.Collections.Generic;
using TournamentAssistant.Core.Helpers;

namespace TournamentAssistant.Core.Models
{
    public class Tournament : BaseTournamentInfo
    {

        public List<WeightCategory> WeightCategories { get; set; } = new List<WeightCategory>();
        public List<PatternCategory> PatternCategories { get; set; } = new List<PatternCategory>();
        public List<JudgeTitle> JudgeTitles { get; set; } = new List<JudgeTitle>();
        public List<TerminationReason> TerminationReasons { get; set; } = new List<TerminationReason>();
        public List<TournamentCategory> TournamentCategorys { get; set; } = new List<TournamentCategory>();
        public List<Team> Teams { get; set; } = new List<Team>();
        public List<TournamentStaff> Staff { get; set; } = new List<TournamentStaff>();
        public bool YearBasedAge { get; set; }
        public List<TournamentStructure> TournamentStructures { get; set; } = new List<TournamentStructure>();
        public bool UseCompositePlace { get; set; }
        public string LeftColor { get; set; }
        public string RightColor { get; set; }
        public bool UseManualSortition { get; set; }
        public bool AllAreasContiniousOrder { get; set; }
        public bool UseAreaLetter { get; set; }
        /// <summary>
        /// In a new instance, fight results and the fight format start enabled, while the other
        /// format selection flags start false.
        /// </summary>
        public bool UseFightResults { get; set; } = true;
        public bool IsPatternFormatSelected { get; set; }
        public bool IsPowerBreakingFormatSelected { get; set; }
        public bool IsSpecialTechniqueFormatSelected { get; set; }
        public bool IsFightFormatSelected { get; set; } = true;
        public string YearBasedAgeDescription
        {
            get
            {
                // False gives the text for age counted at the time of the competition; true gives
                // the text for age by year of birth.
                if (!YearBasedAge)
                {
                    return "По фактическому возрасту спортсмена на момент соревнований";
                }
                return "По году рождения спортсмена.  ";
            }
        }

        public string MainJudge { get; set; }
        public string ChiefSecretary { get; set; }
        /// <summary>
        /// Set to the UTC time when the instance is created; nothing here changes it afterwards.
        /// </summary>
        public DateTime Updated { get; set; } = DateTime.UtcNow;
        public BracketGenerationType BracketGenerationType { get; set; }
        public string BracketGenerationTypeDescription => EnumHelper.GetBracketGenerationTypeDescription(BracketGenerationType);
        /// <summary>
        /// PatternSettings and SportSettings have no initializer, so they stay null until assigned.
        /// </summary>
        public PatternSettings PatternSettings { get; set; }
        public string SortitionDescription => GetSortitionDescription();
        public string ContinuousNumberingDescription
        {
            get
            {
                // False gives the text for separate numbering within each category; true gives the
                // text for continuous numbering across all categories.
                if (!AllAreasContiniousOrder)
                {
                    return "ИНДИВИДУАЛЬНАЯ НУМЕРАЦИЯ СПОРТСМЕНОВ ВНУТРИ КАЖДОЙ КАТЕГОРИИ";
                }
                return "СКВОЗНАЯ НУМЕРАЦИЯ СПОРТСМЕНОВ ЧЕРЕЗ ВСЕ КАТЕГОРИИ";
            }
        }
        public string Hash { get; set; }
        public bool IsHashValid { get; set; }
        public string JudgeSignature { get; set; }
        public string SecretarySignature { get; set; }
        public string Stamp { get; set; }
        public bool SignaturesAndStampsAreAvailable { get; set; }
        public bool StampOverSecretarySignature { get; set; }
        public Guid SportId { get; set; }
        public SportSettings SportSettings { get; set; }

        public bool IsFightFormatAllowed { get; set; }
        public bool IsPatternFormatAllowed { get; set; }
        public bool IsPowerBreakingFormatAllowed { get; set; }
        public bool IsSpecialTechniqueFormatAllowed { get; set; }

        /// <summary>
        /// Manual sortition gives the text about athletes drawing numbers that decide placement in
        /// the weight category. Otherwise it gives the text for an automatic draw.
        /// </summary>
        private string GetSortitionDescription()
        {
            if (UseManualSortition)
            {
                return $"Спорстмены вытягивают номера, на остовании которых строится распределение внутри весовой категории";
            }
            return "Автоматическая жеребьевка спортсменов";
        }
    }
}
