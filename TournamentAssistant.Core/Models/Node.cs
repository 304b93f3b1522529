/*
 * Holds one bracket position as plain settable data: a pair id, an empty flag, a name and order,
 * and the left and right sportsmen with their ids and order values.
 */
using System;

namespace TournamentAssistant.Core.Models
{
    public class Node
    {
        public Guid PairId { get; set; }

        public bool IsEmpty { get; set; }

        public string Name { get; set; }
        public int Order { get; set; }
        public Guid PersonId { get; set; }

        public Guid LeftPersonId { get; set; }
        public Guid RightPersonId { get; set; }
        public int LeftOrder { get; set; }
        public int RightOrder { get; set; }

        public Sportsman Left { get; set; }
        public Sportsman Right { get; set; }
    }
}
