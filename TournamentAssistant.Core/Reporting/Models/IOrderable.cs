/*
 * Lets a reporting model expose a nullable Order position that callers can read and set.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public interface IOrderable
    {
        int? Order { get; set; }
    }
}
