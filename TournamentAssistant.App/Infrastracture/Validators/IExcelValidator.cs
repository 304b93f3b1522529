using System;
using System.Collections.Generic;
using OfficeOpenXml;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.Infrastracture.Validators
{
    /// <summary>
    /// Checks and reads one version of the team application workbook.
    /// </summary>
    public interface IExcelValidator
    {
        ImportFileVersion Version { get; }

        List<string> GetValidationErrors();

        bool ValidateFileStructure(ExcelWorksheet ws);

        bool ValidateDocumentInfo(ExcelWorksheet ws);

        /// <summary>
        /// False when the sheet's team is already among the teams.
        /// </summary>
        bool CanBeProcessed(ExcelWorksheet worksheet, IEnumerable<Team> teams);

        Team ParseTeamResult(ExcelWorksheet worksheet, Guid tournamentId);
    }
}
