using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for PatternCategoriesAreaForm.xaml
    /// </summary>
    public partial class PatternCategoriesAreaForm : Window
    {
        public PatternCategoriesAreaForm()
        {
            InitializeComponent();
        }
    }
}
