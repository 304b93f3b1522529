using System.Windows;

namespace TournamentAssistant.App.Views
{
    /// <summary>
    /// Interaction logic for NewSportsmanForm.xaml
    /// </summary>
    public partial class NewSportsmanForm : Window
    {
        public NewSportsmanForm()
        {
            InitializeComponent();
        }
    }
}
