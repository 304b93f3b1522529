/*
 * Holds counts by gender plus medal totals for one tournament. The three All properties are
 * read-only sums recomputed on each read, e.g. 40 male and 35 female registered give AllRegistered
 * 75.
 */
namespace TournamentAssistant.Core.Models
{
    public class TournamentStatistics
    {
        public string TournamentName { get; set; }
        public int MaleRegistered { get; set; }
        public int FemaleRegistered { get; set; }
        public int AllRegistered => MaleRegistered + FemaleRegistered;
        public int MaleApproved { get; set; }
        public int FemaleApproved { get; set; }
        public int AllApproved => MaleApproved + FemaleApproved;
        public int MaleCategories { get; set; }
        public int FemaleCategories { get; set; }
        public int AllCategories => MaleCategories + FemaleCategories;
        public int GoldCount { get; set; }
        public int SilverCount { get; set; }
        public int BronzeCount { get; set; }

    }
}
