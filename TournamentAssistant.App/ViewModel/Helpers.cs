/*
 * View-model items that turn age, weight and team filter ranges into display labels, plus a holder
 * pairing a format with an id and name. Each DisplayName is rebuilt on every read from current
 * property values.
 */
using System;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.App.ViewModel
{
    public class AgeItem
    {
        public int From { get; set; }
        public int To { get; set; }
        public Gender Gender { get; set; }
        public string Name { get; set; }
        public int CategoryAge { get; set; }
        public bool YearBased { get; set; }
        public int Year { get; set; }
        public string DisplayName
        {
            get
            {
                return GetDisplayName();
            }
        }

        public string GetDisplayName()
        {
            string age = String.Format("{0}-{1}", From, To);

            if (YearBased && Year > 0)
            {
                // Year-based ranges turn ages into birth-year bounds, so the ends swap: Year 50
                // with From 10 and To 12 gives "38-40".
                int f = Year - To;
                int t = Year - From;

                age = String.Format("{0}-{1}", f, t);

            }

            // The age suffix is dropped when the name is "все" in any letter case or CategoryAge
            // is 2.
            if (!(Name.ToLower().Equals("все") || CategoryAge == 2))
            {
                return Name + " " + age;
            }

            return Name;
        }
    }

    public class WeightItem
    {
        public double From { get; set; }
        public double To { get; set; }
        public string DisplayName
        {
            get
            {
                // Doubles compare within 0.01; a range from 0 to MaxWeightValue shows as "ВСЕ",
                // any other passes both bounds through GetWeight before GetWeightRange.
                if (Math.Abs(From - 0) < 0.01 && Math.Abs(To - TournamentAssistant.Core.Helpers.GlobalHelper.MaxWeightValue) < 0.01)
                    return "ВСЕ";

                return TournamentAssistant.Core.Helpers.GlobalHelper.GetWeightRange(TournamentAssistant.Core.Helpers.GlobalHelper.GetWeight(From), TournamentAssistant.Core.Helpers.GlobalHelper.GetWeight(To));
            }
        }
    }

    public class TeamItem
    {
        public Guid TeamId { get; set; }
        public string TeamName { get; set; }
        public string DisplayName
        {
            get
            {
                // Guid.Empty marks the entry labelled "ВСЕ".
                if (TeamId == Guid.Empty)
                    return "ВСЕ";

                return TeamName;
            }
        }
    }

    public class FormatItem
    {
        public Guid Id { get; set; }
        public FormatAssessment Format { get; set; }
        public string Name { get; set; }
    }
}
