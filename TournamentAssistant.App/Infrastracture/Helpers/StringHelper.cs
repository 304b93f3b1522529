namespace TournamentAssistant.App.Infrastracture.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// The capital Latin letter for a number from 1: 1 gives "A", 2 gives "B".
        /// </summary>
        public static string NumberToLetter(int number)
        {
            return ((char)(64 + number)).ToString();
        }
    }
}
