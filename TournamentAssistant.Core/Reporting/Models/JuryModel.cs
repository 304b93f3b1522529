/*
 * Report row for one jury member, with a sequence number and display strings for name, extra info,
 * roles and city.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class JuryModel
    {
        public int Number { get; set; }        
        public string FullName { get; set; }
        public string ExtraInfo { get; set; }
        public string Roles { get; set; }
        public string City { get; set; }
    }
}
