namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// The view model of the TournamentSettings window: the settings, SaveCommand and the closing
    /// of the window are BracketsSettingViewModel's own; this one only loads the current
    /// tournament itself, since its opener sets nothing.
    /// </summary>
    public class TournamentSettingsViewModel : BracketsSettingViewModel
    {
        public TournamentSettingsViewModel()
        {
            ReloadViewModel();
        }
    }
}
