using GalaSoft.MvvmLight;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// The view model of the TournamentSettings window.
    /// Placeholder: the opener only creates it; its settings and saving come with the window.
    /// </summary>
    public class TournamentSettingsViewModel : ViewModelBase
    {
    }
}
