using System.Windows.Controls;

namespace TournamentAssistant.App.Content
{
    /// <summary>
    /// Interaction logic for PatternTablesControl.xaml
    /// 
    /// The table format of pattern execution on the execution page: the rounds of the selected
    /// category with their athletes.
    /// </summary>
    public partial class PatternTablesControl : UserControl
    {
        public PatternTablesControl()
        {
            InitializeComponent();
        }
    }
}
