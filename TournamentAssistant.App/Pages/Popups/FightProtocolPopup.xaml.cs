using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for FightProtocolPopup.xaml
    /// </summary>
    public partial class FightProtocolPopup : Window
    {
        public FightProtocolPopup()
        {
            InitializeComponent();
        }
    }
}
