using System.Collections.Generic;
using System.Windows;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Qualification lists of the open tournament's sport, used to read the imported files and
        /// to admit sportsmen.
        /// </summary>
        public static SportSettings SportSettings { get; set; }

        /// <summary>
        /// Rounds of the categories on each area (key, 0 to 5), numbered over the whole area.
        /// </summary>
        public static Dictionary<int, List<Round>> TournamentAreaRounds { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // A number typed into a box that updates its source at once (the weight, "45.") keeps
            // the text as typed instead of being redrawn from the value ("45").
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
            TournamentAreaRounds = new Dictionary<int, List<Round>>();
            // Area 0 holds the categories not yet on an area; the areas are numbered 1 to 5.
            for (int area = 0; area <= 5; area++)
            {
                TournamentAreaRounds.Add(area, new List<Round>());
            }
            base.OnStartup(e);
        }
    }
}
