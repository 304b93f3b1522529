using System;
using System.Linq;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;

namespace TournamentAssistant.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// 
    /// The menu starts with the tournaments group (the first screen); the preparation group joins
    /// it when a tournament is opened, and the groups of the later stages and the help group as
    /// the tournament reaches them (all window resources).
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        private static readonly string[] GroupOrder = { "Tournaments", "Stage1", "Stage2", "Stage3", "Help" };

        private readonly string _title;

        public MainWindow()
        {
            InitializeComponent();
            _title = Title;
        }

        public void RestoreStage1Group()
        {
            RestoreGroup("Stage1");
        }

        public void RestoreStage2Group()
        {
            RestoreGroup("Stage2");
        }

        public void RestoreStage3Group()
        {
            RestoreGroup("Stage3");
        }

        public void RestoreHelpGroup()
        {
            RestoreGroup("Help");
        }

        /// <summary>
        /// Shows the signed-in user's name in the title.
        /// </summary>
        public void SetLoggedUserText(string userName)
        {
            Title = string.IsNullOrEmpty(userName) ? _title : $"{_title} - {userName}";
        }

        /// <summary>
        /// Adds the group once, in stage order, whatever order the stages are restored in.
        /// </summary>
        private void RestoreGroup(string key)
        {
            var group = (LinkGroup)Resources[key];
            if (MenuLinkGroups.Contains(group))
            {
                return;
            }

            var place = Array.IndexOf(GroupOrder, key);
            MenuLinkGroups.Insert(MenuLinkGroups.Count(g => Array.IndexOf(GroupOrder, g.GroupKey) < place), group);
        }
    }
}
