/*
 * Describes a staff member and the judge titles they hold. Role summaries are derived from Roles
 * on each read, ordered by each title's Order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Helpers;

namespace TournamentAssistant.Core.Models
{
    public class TournamentStaff : ICloneable
    {
        public Guid Id { get; set; }
        public Guid TournamenId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public bool IsOnWeighing { get; set; }
        public string City { get; set; }
        public string ExtraInfo { get; set; }
        public IEnumerable<JudgeTitle> Roles { get; set; }
        /// <summary>
        /// Gives the lowest Order among the roles. It throws when Roles is null or empty, whereas
        /// the string properties below return an empty string in that case.
        /// </summary>
        public int MainRoleOrder => Roles.Min(r => r.Order);
        public Guid SyncId { get; set; }

        public string ShortName => GlobalHelper.GetShortName(FirstName, MiddleName, LastName);

        public string RolesToString
        {
            get
            {
                // Sorts by Order and joins the short names with "; ", so titles with orders 2 and
                // 1 list the order-1 title first.
                if (Roles is not null && Roles.ToArray().Any())
                {
                    var result = Roles.OrderBy(r => r.Order).Select(r => r.ShortName);

                    return string.Join("; ", result.ToArray());
                }

                return string.Empty;
            }
        }

        public string RoleCodesToString
        {
            get
            {
                // Uses the same ordering but joins role ids with ";" and no space.
                if (Roles is not null && Roles.ToArray().Any())
                {
                    var result = Roles.OrderBy(r => r.Order).Select(r => r.Id.ToString());

                    return string.Join(";", result.ToArray());
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares the Roles sequence with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
