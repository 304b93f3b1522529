using System;
using System.Collections.Generic;
using OfficeOpenXml;

namespace TournamentAssistant.App.Infrastracture.Validators
{
    /// <summary>
    /// Lookups shared by the workbook validators.
    /// </summary>
    public class BaseValidator
    {
        /// <summary>
        /// The first row whose first cell holds "ФИО", the header of the sportsmen table; -1 when
        /// there is none.
        /// </summary>
        protected int GetRowIndexForTableHeader(ExcelWorksheet ws)
        {
            if (ws.Dimension == null)
            {
                return -1;
            }

            for (var row = 1; row <= ws.Dimension.End.Row; row++)
            {
                if (ws.Cells[row, 1].Text.ToLower().Contains("фио"))
                {
                    return row;
                }
            }

            return -1;
        }

        /// <summary>
        /// The key of the qualification named by the text, ignoring case (e.g. "1 дан"); -1 when
        /// none matches.
        /// </summary>
        protected int FindQualificationKey(string text, Dictionary<int, string> qualifications)
        {
            if (string.IsNullOrWhiteSpace(text) || qualifications == null)
            {
                return -1;
            }

            foreach (var pair in qualifications)
            {
                if (string.Equals(pair.Value.Trim(), text, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Key;
                }
            }

            return -1;
        }
    }
}
