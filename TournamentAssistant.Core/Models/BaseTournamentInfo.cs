/*
 * Carries the display details of a tournament apart from the entity, plus its
 * TournamentPermissions. It derives text for the type, location and date span, and computes an
 * edit permission date.
 */
using System;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers.Extensions;

namespace TournamentAssistant.Core.Models
{
    public class BaseTournamentInfo
    {
        public Guid Id { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime FinishDate { get; set; }

        public string Name { get; set; }

        public string Organizer { get; set; }

        public string Region { get; set; }

        public string City { get; set; }

        public string Address { get; set; }
       
        public string Sport { get; set; }

        public string Logo { get; set; }

        public TournamentType TournamentType { get; set; }

        public string WeightingTimeRange { get; set; }

        public string TournamentTypeDescription => TournamentType.Description();

        public int State { get; set; }

        /// <summary>
        /// Returns the later of FinishDate plus 14 days and the permissions'
        /// FinalEditActivationDate, both with time dropped. For example, a finish three weeks
        /// before the activation date yields the activation date, and a finish one week before
        /// yields the finish plus 14 days.
        /// </summary>
        public DateTime GetEditPermissionDate()
        {
            var twoWeeksAfter = FinishDate.Date.AddDays(14).Date;
            
            return twoWeeksAfter >= TournamentPermissions.FinalEditActivationDate.Date
                ? FinishDate.Date.AddDays(14).Date
                : TournamentPermissions.FinalEditActivationDate.Date;
        }

        public TournamentPermissions TournamentPermissions { get; set; } = new TournamentPermissions();

        public string CityInfo
        {
            get
            {
                // Null parts concatenate as empty. With both null, ", " trims to "," and then to
                // empty; with only Region set, the trailing comma is dropped.
                return (Region + ", " + City).Trim().TrimEnd(',');
            }
        }

        public string TournamentDate
        {
            get
            {
                // Only a strictly later FinishDate produces a range; otherwise StartDate shows
                // alone, in the current culture's short date format.
                if (StartDate < FinishDate)
                {
                    return StartDate.ToShortDateString() + "-" + FinishDate.ToShortDateString();
                }

                return StartDate.ToShortDateString();
            }
        }
    }
}
