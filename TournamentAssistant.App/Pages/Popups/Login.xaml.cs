using System.Windows;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        public Login()
        {
            InitializeComponent();
            // The opener sets no DataContext, so the window makes its own view model.
            DataContext = new LoginViewModel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
