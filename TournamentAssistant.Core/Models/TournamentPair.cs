/*
 * Represents one bout as a node in a tree of TournamentPair objects linked by Parent, Left and
 * Right, holding a PersonId, placement fields and a result.
 */
using System;
using TournamentAssistant.Core.Enums;

namespace TournamentAssistant.Core.Models
{
    /// <summary>
    /// Поединок
    /// </summary>
    [Serializable]
    public class TournamentPair : ICloneable
    {
        public Guid PersonId { get; set; }

        public TournamentPair Parent { get; set; }
        public TournamentPair Left { get; set; }
        public TournamentPair Right { get; set; }

        public string PairIndex { get; set; }
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Признак того, что пару можно обновлять
        /// </summary>
        public bool CanBeUpdated { get; set; } = true;

        public int Order { get; set; }
        public int Depth { get; set; }
        public string NodeName { get; set; }
        public int SortitionNumber { get; set; }
        public bool Normalized { get; set; }
        public string Score { get; set; }
        public bool Optional { get; set; }
        public int Place { get; set; }
        public PairExecutionResult PairExecutionResult { get; set; }
        public string LoserNodeName { get; set; }
        public Guid CategoryId { get; set; }

        /// <summary>
        /// MemberwiseClone copies fields without running initializers, so the copy keeps the same
        /// Id and shares its Parent, Left and Right nodes with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
