/*
 * Holds a tournament's athlete package size, feature switches and edit activation time.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    public class TournamentPermissions
    {
        public int TotalAthletesPackage { get; set; }

        public bool AllowSignaturesAndStamps { get; set; }

        public bool AllowAgeGroupsReports { get; set; }

        public DateTime EditActivationDate { get; set; }

        public int HoursDelta { get; set; }

        /// <summary>
        /// Drops the time of day from EditActivationDate and adds HoursDelta hours. For example, an
        /// activation at 14:30 with HoursDelta 36 gives noon of the following day.
        /// </summary>
        public DateTime FinalEditActivationDate
        {
            get
            {
                var d = EditActivationDate.Date;
                return d.AddHours(HoursDelta);
            }
        }
    }
}
