/*
 * A popup whose close button calls Close without touching DialogResult, which works whether the
 * window was opened with Show or ShowDialog.
 */
using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for TournamentStatisticsForm.xaml
    /// </summary>
    public partial class TournamentStatisticsForm : Window
    {
        public TournamentStatisticsForm()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
