using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for PatternExecutionForm.xaml
    /// </summary>
    public partial class PatternExecutionForm : Window
    {
        public PatternExecutionForm()
        {
            InitializeComponent();
        }
    }
}
