namespace TournamentAssistant.Core.Enums
{
    /// <summary>
    /// The orders that ImportService gives the special judge titles: the main judge and the head
    /// secretary come before the ordinary titles.
    /// </summary>
    public enum SpecialRole : int
    {
        Main = -2,
        Sec = -1
    }
}
