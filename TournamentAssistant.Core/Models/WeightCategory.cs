/*
 * Flat record of a weight category. Unlike TournamentCategory, AgeRange and WeightRange are stored
 * strings here, so changing MinAge or MaxAge leaves them as they were.
 */
using TournamentAssistant.Core.Enums;
using System;

namespace TournamentAssistant.Core.Models
{
    public class WeightCategory
    {
        public Guid Id { get; set; }
        public Guid TournamentId { get; set; }
        public string Name  { get; set; }
        public Gender Gender    { get; set; }
        public int MinAge { get; set; }
        public int MaxAge { get; set; }
        public string AgeRange { get; set; }
        public int  AgeCategory { get; set; }
        public string  WeightRange { get; set; }
        public Guid SyncId { get; set; }
    }
}
