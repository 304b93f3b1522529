/*
 * A dialog window whose Cancel sets DialogResult to false, closing it so that ShowDialog returns
 * false to the caller.
 */
using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for CategoryForm.xaml
    /// </summary>
    public partial class CategoryForm : Window
    {
        public CategoryForm()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
