using System.Windows.Controls;

namespace TournamentAssistant.App.Content
{
    /// <summary>
    /// Interaction logic for PatternTablesControl.xaml
    /// 
    /// Place of the table format of pattern execution on the execution page; it shows nothing yet.
    /// </summary>
    public partial class PatternTablesControl : UserControl
    {
        public PatternTablesControl()
        {
            InitializeComponent();
        }
    }
}
