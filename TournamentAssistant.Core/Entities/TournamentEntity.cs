/*
 * Is the root record of a tournament: the other per-tournament entities reference it through
 * TournamentId, and the collections here are their navigation ends. Permissions are kept as a byte
 * array and exchanged with TournamentPermissions objects through a serializer. CalculateHash
 * derives a SHA-256 fingerprint of five identifying fields, and IsTournamentValid compares it with
 * the stored Hash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;

using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using System.Security.Cryptography;

namespace TournamentAssistant.Core.Entities
{
    public class TournamentEntity
    {
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Set to the current UTC time when the object is constructed; EF replaces it with the
        /// stored value on load, and it does not update itself on later changes.
        /// </summary>
        public DateTime Updated { get; set; } = DateTime.UtcNow;

        [MaxLength]
        public string Logo { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public DateTime StartDate { get; set; }

        public DateTime FinishDate { get; set; }

        public string Organizer { get; set; }

        public string Region { get; set; }

        public string City { get; set; }

        public string Address { get; set; }

        public Enums.TournamentType TournamentType { get; set; }

        public string Sport { get; set; }

        public string WeightingTimeRange { get; set; }

        public int State { get; set; }

        public bool YearBasedAge { get; set; }

        public bool UseCompositePlace { get; set; }

        public string LeftColor { get; set; }

        public string RightColor { get; set; }

        public bool UseManualSortition { get; set; }

        public bool AllAreasContiniousOrder { get; set; }

        public bool UseAreaLetter { get; set; }

        /// <summary>
        /// Serialized permission data; read and write it through GetPermissions and SetPermissions.
        /// </summary>
        [MaxLength]
        public byte[] TournamentPermission { get; set; }

        public Enums.BracketGenerationType BracketGenerationType { get; set; }

        public bool UseFightResults { get; set; }

        public virtual ICollection<WeightCategoryEntity> WeightCategories { get; set; }

        public virtual ICollection<JudgeTitleEntity> JudgeTitles { get; set; }

        public virtual ICollection<TerminationReasonEntity> TerminationReasons { get; set; }

        public virtual ICollection<TournamentCategoryEntity> TournamentCategorys { get; set; }

        public virtual ICollection<TournamentPatternCategoryEntity> TournamentPatternCategories { get; set; }

        public virtual ICollection<TeamEntity> Teams { get; set; }

        public virtual ICollection<TournamentStaffEntity> Staff { get; set; }

        public virtual ICollection<TournamentStructureEntity> TournamentStructures { get; set; }

        public virtual ICollection<PatternSettingsEntity> PatternSettings { get; set; }

        /// <summary>
        /// Expected to hold the lowercase hex text returned by CalculateHash; IsTournamentValid
        /// compares the two.
        /// </summary>
        public string Hash { get; set; }
        [MaxLength]
        public string JudgeSignature { get; set; }
        [MaxLength]
        public string SecretarySignature { get; set; }
        [MaxLength]
        public string Stamp { get; set; }
        public bool SignaturesAndStampsAreAvailable { get; set; }
        public bool StampOverSecretarySignature { get; set; }
        public Guid SportId { get; set; }
        public bool IsFightFormatAllowed { get; set; }
        public bool IsPatternFormatAllowed { get; set; }
        public bool IsPowerBreakingFormatAllowed { get; set; }
        public bool IsSpecialTechniqueFormatAllowed { get; set; }
        public bool IsFightFormatSelected { get; set; }
        public bool IsPatternFormatSelected { get; set; }
        public bool IsPowerBreakingFormatSelected { get; set; }
        public bool IsSpecialTechniqueFormatSelected { get; set; }
        public TournamentPermissions GetPermissions()
        {
            return TournamentPermissionsSerializer.Deserialize(TournamentPermission);
        }

        public void SetPermissions(TournamentPermissions permissions)
        {
            TournamentPermission = TournamentPermissionsSerializer.Serialize(permissions);
        }

        /// <summary>
        /// Builds the text from Id, Name, Sport, Address and the date part of StartDate, ignoring
        /// time of day, then encodes it as UTF-8 and hashes it with SHA-256. The 32 hash bytes
        /// become 64 lowercase hex characters: BitConverter gives pairs like "A1-0F", the dashes
        /// are removed and the result is lowered. Null strings interpolate as nothing. Changing any
        /// other field, such as City or FinishDate, leaves the hash unchanged.
        /// </summary>
        public string CalculateHash()
        {
            var raw = $"{Id}{Name}{Sport}{Address}{StartDate:yyyy-MM-dd}";

            using (var sha = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(raw);
                var hash = sha.ComputeHash(bytes);
                return BitConverter
                    .ToString(hash)
                    .Replace("-", "")
                    .ToLower();
            }
        }

        /// <summary>
        /// String == is ordinal and case-sensitive, so a null or uppercase Hash returns false, as
        /// does any edit to a hashed field after Hash was set.
        /// </summary>
        public bool IsTournamentValid()
        {
            return Hash == CalculateHash();
        }
    }
    




}
