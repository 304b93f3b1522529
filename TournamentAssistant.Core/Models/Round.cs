/*
 * Groups the bracket nodes of one round with the round's depth and copies of the owning category's
 * name, gender, maximum age, maximum weight, order and id.
 */
using TournamentAssistant.Core.Enums;
using System;
using System.Collections.Generic;

namespace TournamentAssistant.Core.Models
{
    public class Round
    {
        public string RoundName { get; set; }

        public string CategoryName { get; set; }
        public Gender CategoryGender { get; set; }
        public int CategoryMaxAge { get; set; }
        public int CategoryMaxWeight { get; set; }
        public int CategoryOrder { get; set; }
        public Guid CategoryId { get; set; }

        public int Depth { get; set; }

        public List<Node> Nodes { get; set; }

        public bool IsRoundRobin { get; set; }
    }
}
