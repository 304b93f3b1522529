/*
 * A window with no code-behind logic: its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for TournamentPatternSettingsForm.xaml
    /// </summary>
    public partial class TournamentPatternSettingsForm : Window
    {
        public TournamentPatternSettingsForm()
        {
            InitializeComponent();
        }
    }
}
