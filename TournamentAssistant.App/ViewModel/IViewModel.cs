namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// A page's view model; the page reloads it on every visit.
    /// </summary>
    public interface IViewModel
    {
        void ReloadViewModel();
    }
}
