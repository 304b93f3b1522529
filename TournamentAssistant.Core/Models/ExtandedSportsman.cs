/*
 * Adds flat team, coach and category values to the Sportsman model, so one object carries what
 * would otherwise need entity navigation. Every added member is a plain settable property that the
 * builder must fill.
 */
using System;
using TournamentAssistant.Core.Entities;

namespace TournamentAssistant.Core.Models
{
    public class ExtandedSportsman : Sportsman
    {
        public string TeamName { get; set; }

        public string CoachName { get; set; }

        public string TeamCity { get; set; }

        public Guid TeamId { get; set; }

        public string CategoryName { get; set; }

        public int CategoryOrderAge { get; set; }

        public int CategoryOrderWeight { get; set; }

        public int CategoryOrderGender { get; set; }

        public int OrderAgeCategory { get; set; }

        public string PatternCategoryName { get; set; }

        public Guid CategoryId { get; set; }

        public bool PatternConfirmed { get; set; }

        public bool CombatConfirmed { get; set; }
    }
}
