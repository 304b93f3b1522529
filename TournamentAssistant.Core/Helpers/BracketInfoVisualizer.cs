/*
 * Returns an empty string from VisualizeBrackets for every input, null or not; nothing is read
 * from the brackets info.
 */
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Helpers
{
    public class BracketInfoVisualizer
    {
        public static string VisualizeBrackets(BracketsInfo bracketsInfo)
        {
            if (bracketsInfo == null)
            {
                return string.Empty;
            }
            return string.Empty;
        }
    }
}
