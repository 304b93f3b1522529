/*
 * One signature line made of a title string and a name string.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class SignModel
    {
        public string Title { get; set; }
        public string Name { get; set; }
    }
}
