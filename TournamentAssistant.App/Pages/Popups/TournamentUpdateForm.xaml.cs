using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for TournamentUpdateForm.xaml
    /// </summary>
    public partial class TournamentUpdateForm : Window
    {
        public TournamentUpdateForm()
        {
            InitializeComponent();
        }
    }
}
