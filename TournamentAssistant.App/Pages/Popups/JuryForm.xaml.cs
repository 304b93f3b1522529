using System.Windows;
using TournamentAssistant.App.ViewModel;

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

        /// <summary>
        /// Click is raised before the button's command runs, so the ticked positions reach
        /// Model.Roles before SaveCommand checks them.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as JuryFormViewModel)?.UpdateRoles();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
