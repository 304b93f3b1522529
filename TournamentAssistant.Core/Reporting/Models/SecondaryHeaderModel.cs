/*
 * Header that stores a report name and returns it upper-cased.
 */
namespace TournamentAssistant.Core.Reporting.Models
{
    public class SecondaryHeaderModel
    {
        private string _reportName;

        public string ReportName
        {
            // Throws if read before a value is set, because the field starts as null.
            get { return _reportName.ToUpper(); }
            set { _reportName = value; }
        }
    }
}
