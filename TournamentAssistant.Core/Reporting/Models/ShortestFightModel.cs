/*
 * Report row for one fight, with title, winner, reason, time and corner colors, plus the name,
 * age, weight, team and coach for each side. Setting Left or Right copies those five strings from
 * the given PersonModel into the flat Left* or Right* properties. The flat properties can also be
 * set on their own, and the next assignment to Left or Right overwrites them.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class ShortestFightModel
    {
        private PersonModel _left;
        private PersonModel _right;

        public string Title { get; set; }

        public string Winner { get; set; }

        public string Reason { get; set; }

        public string Time { get; set; }

        public string LeftFullName { get; set; }

        public string LeftAge { get; set; }

        public string LeftWeight { get; set; }

        public string LeftTeam { get; set; }

        public string LeftCoach { get; set; }

        public string RightFullName { get; set; }

        public string RightAge { get; set; }

        public string RightWeight { get; set; }

        public string RightTeam { get; set; }

        public string RightCoach { get; set; }

        public string LeftColor { get; set; }

        public string RightColor { get; set; }
        
        public PersonModel Left
        {
            get { return _left; }
            set 
            { 
                // The value must not be null, because its fields are read right away; the copies
                // are taken once, so later changes to the PersonModel do not reach LeftFullName
                // and the other copied fields.
                _left = value;
                LeftFullName = _left.FullName;
                LeftAge = _left.Age;
                LeftWeight = _left.Weight;
                LeftTeam = _left.Team;
                LeftCoach = _left.Coach;
            }
        }

        public PersonModel Right
        {
            get { return _right; }
            set 
            { 
                // Same copying as Left, for the right-hand fields.
                _right = value;
                RightFullName = _right.FullName;
                RightAge = _right.Age;
                RightWeight = _right.Weight;
                RightTeam = _right.Team;
                RightCoach = _right.Coach;
            }
        }
        
    }
}
