/*
 * Groups four bracket pairs, winners, losers, final and extra round; none is initialized, so each
 * starts null.
 */
namespace TournamentAssistant.Core.Models
{
    public class DoubleEliminationBrackets
    {
        public TournamentPair Winners { get; set; }

        public TournamentPair Loosers { get; set; }

        public TournamentPair Final { get; set; }

        public TournamentPair ExtraRound { get; set; }
    }
}
