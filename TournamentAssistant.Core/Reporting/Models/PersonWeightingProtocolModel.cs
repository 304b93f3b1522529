/*
 * One line of a weighing protocol: row number, name, team, weight as text, an integer sortition
 * number and a free-form description.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class PersonWeightingProtocolModel
    {
        public int Number { get; set; }

        public string Fio { get; set; }

        public string Team { get; set; }

        public string CurrentWeight { get; set; }

        public int SortitionNumber { get; set; }

        public string Description { get; set; }
    }
}
