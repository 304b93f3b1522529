/*
 * Lets a reporting model hand back its rows as untyped objects for building a report.
 */
using System.Collections.Generic;

namespace TournamentAssistant.Core.Reporting.Models
{
    public interface IReportRowsContainer
    {
        IEnumerable<object> GetReportRows();
    }
}
