using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for ChangeCategory.xaml
    /// </summary>
    public partial class ChangeCategory : Window
    {
        public ChangeCategory()
        {
            InitializeComponent();
        }
    }
}
