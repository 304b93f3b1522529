/*
 * Builds one printable fight pair from two sportsmen by turning each side into an upper-cased name
 * and team, an age or birth year, weight text, rank, a number string and an order. Either
 * sportsman may be null: that side's name, team, rank and number text become null and its weight
 * becomes an empty string. The constructor sets every field once. The two number strings are
 * recomputed on each read from the order fields and from the letter and flag chosen at
 * construction.
 */
using System;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Reporting.Models
{
    public class PairModel
    {
        public int Number { get; set; }

        public string LeftName { get; set; }

        public string LeftTeam { get; set; }

        public string LeftSportRang { get; set; }

        public string LeftAge { get; set; }

        public string LeftWeight { get; set; }

        public int LeftOrder { get; set; }
        public string LeftSortition { get; private set; }

        public string RightName { get; set; }

        public string RightTeam { get; set; }

        public string RightSportRang { get; set; }

        public string RightAge { get; set; }

        public string RightWeight { get; set; }

        public int RightOrder { get; set; }
        public string RightSortition { get; private set; }

        public bool UseAreaLetter { get; private set; }

        public string LeftNumberString
        {
            get
            {
                // With area 2 and order 3 this gives "B-3"; without area letters it gives "№ 3".
                return UseAreaLetter ? $"{Letter}-{LeftOrder}" : $"№ {LeftOrder}";
            }
        }

        public string RightNumberString
        {
            get
            {
                return UseAreaLetter ? $"{Letter}-{RightOrder}" : $"№ {RightOrder}";
            }
        }

        

        public int Order { get; set; }
        public int LeftNumber { get; set; }
        public int RightNumber { get; set; }
        public string Category { get; set; }

        public string Letter { get; private set; }
        public int RoundNumber { get; set; }

        public bool Finished { get; set; } = false;

        public PairModel(int order, Sportsman left, Sportsman right, int leftOrder, int rightOrder, string category, int roundNumber, Guid id, bool useYearOfBirth, bool useContiniosNumbering = false, bool useAreaLetter = false, int area = 1)
        {
            UseAreaLetter = useAreaLetter;
            // Character code 64 + area, so the default area 1 gives "A" and area 3 gives "C".
            Letter = (((char)(64 + area)).ToString()).ToUpper();

            // Picks ContiniousNumber or SortitionNumber as text, depending on the flag; the result
            // is null when that side is absent.
            LeftSortition = useContiniosNumbering ? left?.ContiniousNumber.ToString() : left?.SortitionNumber.ToString();
            RightSortition = useContiniosNumbering ? right?.ContiniousNumber.ToString() : right?.SortitionNumber.ToString();

            Order = order;
            LeftName = left?.FullName.ToUpper();
            LeftTeam = left?.TeamName.ToUpper();
            // In year mode only the birth year is printed, for example "2010"; otherwise it prints
            // the age followed by the text GlobalHelper.GetAgeString returns for that age.
            LeftAge = useYearOfBirth ? $"{left?.DateOfBirth.Year}" : $"{left?.Age} {GlobalHelper.GetAgeString(left?.Age)}";
            // An absent side gets an empty weight; otherwise GetWeightString formats CurrentWeight
            // with its second argument set to true.
            LeftWeight = left != null ? GlobalHelper.GetWeightString(left?.CurrentWeight ?? 0, true) : string.Empty;
            LeftOrder = leftOrder;
            LeftSportRang = left?.Rang;

            RightName = right?.FullName.ToUpper();
            RightTeam = right?.TeamName.ToUpper();
            RightAge = useYearOfBirth ? $"{right?.DateOfBirth.Year}" : $"{right?.Age} {GlobalHelper.GetAgeString(right?.Age)}";
            RightWeight = right != null ? GlobalHelper.GetWeightString(right?.CurrentWeight ?? 0, true) : string.Empty;
            RightOrder = rightOrder;
            RightSportRang = right?.Rang;

            Category = category;
            RoundNumber = roundNumber;
            // Any non-empty id marks the pair as finished, and Guid.Empty leaves it unfinished.
            Finished = id != Guid.Empty;
        }
    }
}
