using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for JuryForm.xaml
    /// </summary>
    public partial class JuryForm : Window
    {
        public JuryForm()
        {
            InitializeComponent();
        }
    }
}
