namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// Values of Tournament.State: an imported tournament is in preparation (1); the draw moves it
    /// to execution (2) and finishing every bout to results (3).
    /// </summary>
    public static class TournamentState
    {
        public const int Stage1 = 1;

        public const int Stage2 = 2;

        public const int Stage3 = 3;
    }
}
