using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for TeamMemberForm.xaml
    /// </summary>
    public partial class TeamMemberForm : Window
    {
        public TeamMemberForm()
        {
            InitializeComponent();
        }
    }
}
