using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TournamentAssistant.App.Views
{
    /// <summary>
    /// A popup with a sportsman's card (name, age, weight, team, rank, coach) shown in a tooltip
    /// frame.
    /// </summary>
    public class DraggablePopup : Popup
    {
        private readonly TextBlock _name = new TextBlock { FontWeight = System.Windows.FontWeights.Bold };
        private readonly TextBlock _age = new TextBlock();
        private readonly TextBlock _weight = new TextBlock();
        private readonly TextBlock _team = new TextBlock();
        private readonly TextBlock _rang = new TextBlock();
        private readonly TextBlock _coach = new TextBlock();

        public DraggablePopup()
        {
            ToolTip = new ToolTip
            {
                Content = new StackPanel { Children = { _name, _age, _weight, _team, _rang, _coach } }
            };
            Child = ToolTip;
        }

        /// <summary>
        /// The frame of the card.
        /// </summary>
        public new ToolTip ToolTip { get; }

        public void SetData(string name, string age, string weight, string team, string rang, string coach)
        {
            _name.Text = name;
            _age.Text = age;
            _weight.Text = weight;
            _team.Text = team;
            _rang.Text = rang;
            _coach.Text = coach;
        }
    }
}
