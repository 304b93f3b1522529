/*
 * A form window whose cancel handler sets DialogResult to false, which closes a window opened by
 * ShowDialog and returns false.
 */
using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for StructureForm.xaml
    /// </summary>
    public partial class StructureForm : Window
    {
        public StructureForm()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
