/*
 * Code-behind of a WPF dialog window. Cancel sets DialogResult to false, which closes a window
 * opened with ShowDialog.
 */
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

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
