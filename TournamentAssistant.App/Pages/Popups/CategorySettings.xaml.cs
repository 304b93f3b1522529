/*
 * A dialog window; Cancel sets DialogResult to false, which closes it and makes the opening
 * ShowDialog call return false.
 */
using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for CategorySettings.xaml
    /// </summary>
    public partial class CategorySettings : Window
    {
        public CategorySettings()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
