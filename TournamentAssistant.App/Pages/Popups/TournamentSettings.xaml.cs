using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for TournamentSettings.xaml
    /// </summary>
    public partial class TournamentSettings : Window
    {
        public TournamentSettings()
        {
            InitializeComponent();
        }
    }
}
