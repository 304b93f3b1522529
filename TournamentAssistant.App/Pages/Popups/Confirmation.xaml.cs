/*
 * A dialog window; Cancel sets DialogResult to false, which closes it and makes ShowDialog return
 * false to the caller.
 */
using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for Confirmation.xaml
    /// </summary>
    public partial class Confirmation : Window
    {
        public Confirmation()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
