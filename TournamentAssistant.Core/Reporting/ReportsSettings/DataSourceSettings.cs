/*
 * Base settings that name a data method by string and carry a OneItemPerPage flag, which the
 * constructor sets to false.
 */
namespace TournamentAssistant.Core.Reporting.ReportsSettings
{
    public class DataSourceSettings
    {
        public string MethodName { get; set; }
        public bool OneItemPerPage { get; set; }

        public DataSourceSettings()
        {
            OneItemPerPage = false;
        }
    }
}
