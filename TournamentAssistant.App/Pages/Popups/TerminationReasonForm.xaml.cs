/*
 * A dialog window with a single handler: Cancel assigns DialogResult = false, which closes the
 * modal window and gives ShowDialog a false result.
 */
using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for TerminationReasonForm.xaml
    /// </summary>
    public partial class TerminationReasonForm : Window
    {
        public TerminationReasonForm()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
