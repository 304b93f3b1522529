using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Interaction logic for ReportPopup.xaml
    /// </summary>
    public partial class ReportPopup : Window
    {
        public ReportPopup()
        {
            InitializeComponent();
        }
    }
}
