namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// A view model that saves its edits when asked to.
    /// </summary>
    public interface ISaveableModel
    {
        void SaveModel();
    }
}
