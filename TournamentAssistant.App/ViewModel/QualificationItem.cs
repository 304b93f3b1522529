/*
 * Plain holder pairing an integer qualification value with a name, with no range checks.
 */
namespace TournamentAssistant.App.ViewModel
{
    public class QualificationItem
    {
        public int QualificationValue { get; set; }
        public string Name { get; set; }
    }
}
