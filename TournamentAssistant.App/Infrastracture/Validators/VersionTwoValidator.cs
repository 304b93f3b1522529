/*
 * Checks and imports an Excel team application sheet with a fixed layout: the full team name in
 * row 2, the short name in row 3, then a header row and one athlete per row in twelve fixed
 * columns. Callers are expected to run ValidateFileStructure and ValidateDocumentInfo first and
 * read GetValidationErrors if either fails. CanBeProcessed rejects a sheet whose team name is
 * already taken, and ParseTeamResult builds the Team with its athletes and coaches. Both the
 * validator and the parser find the header row through the base class and use IsRowEmpty to find
 * where the athlete list ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OfficeOpenXml;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.Infrastracture.Validators
{
    /// <summary>
    /// Holds validation messages across calls. The same instance can run both validation passes on
    /// one worksheet and report all the messages together.
    /// </summary>
    public class VersionTwoValidator : BaseValidator, IExcelValidator
    {
        /// <summary>
        /// Nothing in this class clears this list, so messages from earlier calls on the same
        /// instance stay in it.
        /// </summary>
        private List<string> validationErrors = new List<string>();

        public ImportFileVersion Version => ImportFileVersion.Version2;

        public VersionTwoValidator() { }

        /// <summary>
        /// Returns the field itself rather than a copy, so later validation calls add to the list
        /// the caller already holds.
        /// </summary>
        public List<string> GetValidationErrors() => validationErrors;

        /// <summary>
        /// Checks only labels and column order, not data. It records every mismatch it finds except
        /// when the header row is missing, in which case it returns straight away.
        /// </summary>
        public bool ValidateFileStructure(ExcelWorksheet ws)
        {
            var result = true;

            // Column A of rows 2 and 3 must hold the labels for the full and short team names. The
            // match is a lower-case substring test, so extra text around a label is accepted.
            if (ws.Cells[2, 1].Value == null || !ws.Cells[2, 1].Value.ToString().ToLower().Contains("полное название"))
            {
                result = false;
                validationErrors.Add("Ошибка шаблона. Полное название команды должно указыватсья на второй строке");
            }

            if (ws.Cells[3, 1].Value == null || !ws.Cells[3, 1].Value.ToString().ToLower().Contains("краткое название"))
            {
                result = false;
                validationErrors.Add("Ошибка шаблона. Краткое название команды должно указыватсья на третьей строке");
            }

            // The base helper returns -1 when no header row is found. Without a header row there
            // are no columns to check, so the method returns early.
            var headerIndex = base.GetRowIndexForTableHeader(ws);

            if (headerIndex == -1)
            {
                result = false;
                validationErrors.Add("Шаблон не содержит таблицы с данными для импорта.");
                return result;
            }

            // All twelve header cells must contain their expected text in this exact order. For
            // the multi-word headers in columns 5, 6, 8, 9 and 10, spaces are removed before
            // matching, so spacing differences are accepted. A single combined message is added,
            // however many columns fail.
            if (ws.Cells[headerIndex, 1].Text == string.Empty || !ws.Cells[headerIndex, 1].Text.ToString().ToLower().Trim().Contains("фио") ||
                ws.Cells[headerIndex, 2].Text == string.Empty || !ws.Cells[headerIndex, 2].Text.ToString().ToLower().Contains("пол") ||
                ws.Cells[headerIndex, 3].Text == string.Empty || !ws.Cells[headerIndex, 3].Text.ToString().ToLower().Contains("дд.мм.гггг") ||
                ws.Cells[headerIndex, 4].Text == string.Empty || !ws.Cells[headerIndex, 4].Text.ToString().ToLower().Contains("вес") ||
                ws.Cells[headerIndex, 5].Text == string.Empty || !ws.Cells[headerIndex, 5].Text.ToString().ToLower().Trim().Replace(" ", string.Empty).Contains("спортивнаяквалификация") ||
                ws.Cells[headerIndex, 6].Text == string.Empty || !ws.Cells[headerIndex, 6].Text.ToString().ToLower().Trim().Replace(" ", string.Empty).Contains("техническаяквалификация") ||
                ws.Cells[headerIndex, 7].Text == string.Empty || !ws.Cells[headerIndex, 7].Text.ToString().ToLower().Trim().Contains("поединки") ||
                ws.Cells[headerIndex, 8].Text == string.Empty || !ws.Cells[headerIndex, 8].Text.ToString().ToLower().Trim().Replace(" ", string.Empty).Contains("форм.компл.") ||
                ws.Cells[headerIndex, 9].Text == string.Empty || !ws.Cells[headerIndex, 9].Text.ToString().ToLower().Replace(" ", string.Empty).Contains("первыйтренер") ||
                ws.Cells[headerIndex, 10].Text == string.Empty || !ws.Cells[headerIndex, 10].Text.ToString().ToLower().Replace(" ", string.Empty).Contains("второйтренер") ||
                ws.Cells[headerIndex, 11].Text == string.Empty || !ws.Cells[headerIndex, 11].Text.ToString().ToLower().Contains("город") ||
                ws.Cells[headerIndex, 12].Text == string.Empty || !ws.Cells[headerIndex, 12].Text.ToString().ToLower().Contains("клуб"))
            {
                result = false;
                validationErrors.Add("Шаблон имеет неправильный набор и последовательность колонок.");
            }

            return result;
        }

        /// <summary>
        /// Checks the team names and each athlete row from the header down. It returns after the
        /// first row that leaves the result false, so later rows are not reported.
        /// </summary>
        public bool ValidateDocumentInfo(ExcelWorksheet ws)
        {
            var headerIndex = base.GetRowIndexForTableHeader(ws);

            if (headerIndex == -1)
            {
                validationErrors.Add("Шаблон не содержит таблицы с данными для импорта.");
                return false;
            }

            var result = true;

            // A null cell Value means the cell is empty. A cell that holds only spaces still
            // passes.
            if(ws.Cells[2, 2].Value?.ToString() == null)
            {
                result = false;
                validationErrors.Add("Не заполнено полное название команды.");
            }

            if(ws.Cells[3, 2].Value?.ToString() == null)
            {
                result = false;
                validationErrors.Add("Не заполнено краткое название команды.");
            }

            // When no rows follow the header, the method returns false at the end without adding
            // any message.
            if (ws.Dimension.End.Row > headerIndex)
            {
                for (int row = headerIndex + 1; row <= ws.Dimension.End.Row; row++)
                {
                    // A row counts as the end of the list only when it and the next two rows are
                    // all empty. This lets one or two blank rows sit inside the list, which
                    // ParseTeamResult skips in the same way.
                    if (IsRowEmpty(ws, row) && IsRowEmpty(ws, row + 1) && IsRowEmpty(ws, row + 2))
                    {
                        // If the very first row after the header already starts three empty rows,
                        // the list has no athletes.
                        if(row == headerIndex + 1)
                        {
                            validationErrors.Add("Список спортсменов пуст.");
                            result = false; ;
                        }

                        break;
                    }
                    // Athletes are numbered from the header. For example, with the header in row
                    // 5, row 6 is reported as athlete №1.
                    if (string.IsNullOrEmpty(ws.Cells[row, 1].Text.Trim()))
                    {
                        result = false;
                        validationErrors.Add($"Спортсмен №{row - headerIndex}: Не заполнено ФИО спортсмена.");
                    }

                    if (string.IsNullOrEmpty(ws.Cells[row, 2].Text))
                    {
                        result = false;
                        validationErrors.Add($"Спортсмен №{row - headerIndex}: Не заполнен пол спортсмена.");
                    }
                    else
                    {
                        // Only 'м' or 'ж' are allowed here, in any case and with surrounding
                        // spaces. ParseTeamResult treats every value other than 'м' as female, so
                        // this check is what keeps other values out.
                        var gender = ws.Cells[row, 2].Text.Trim().ToLower();
                        if (!gender.Equals("м") && !gender.Equals("ж"))
                        {
                            result = false;
                            validationErrors.Add($"Спортсмен №{row - headerIndex}: Некорректно заполнен пол спортсмена. Используйте 'м' или 'ж'.");
                        }
                    }

                    // TryParse uses the current culture. This matches the Convert.ToDateTime call
                    // in ParseTeamResult, so a date that passes here can be parsed there.
                    if (!DateTime.TryParse(ws.Cells[row, 3].Text.Trim(), out DateTime dob))
                    {
                        result = false;
                        validationErrors.Add($"Спортсмен №{row - headerIndex}: Некорректно заполнена дата рождения спортсмена.");
                    }

                    try
                    {
                        // A comma is turned into a dot and the text is parsed with en-US rules, so
                        // both "72,5" and "72.5" are accepted. The parsed value is thrown away;
                        // only a parse failure matters.
                        if (string.IsNullOrEmpty(ws.Cells[row, 4].Text))
                        {
                            validationErrors.Add($"Спортсмен №{row - headerIndex}: Некорректно указан текущий вес спортсмена.");
                            result = false;
                        }
                        else
                            Convert.ToDouble(ws.Cells[row, 4].Text.Trim().Replace(",", "."), new CultureInfo("en-US"));
                    }
                    catch (Exception e)
                    {
                        result = false;
                        validationErrors.Add($"Спортсмен №{row - headerIndex}: Некорректно указан текущий вес спортсмена.");
                    }

                    //check for tournament format assessments
                    if (!string.IsNullOrEmpty(ws.Cells[row, 8].Text) && string.IsNullOrEmpty(ws.Cells[row, 5].Text) && string.IsNullOrEmpty(ws.Cells[row, 6].Text))
                    {
                        // Reached when column 8 is filled but both qualification columns 5 and 6
                        // are empty. An athlete entered for pattern events must have at least one
                        // qualification.
                        result = false;
                        validationErrors.Add($"Спортсмен №{row - headerIndex}: Заявлен на соревнования в показательных выступлениях, но не указана квалификация.");
                    }

                    //check for coach
                    if (string.IsNullOrEmpty(ws.Cells[row, 9].Text))
                    {
                        // Column 9 holds the first coach. ParseTeamResult groups athletes under
                        // this name, so it must not be empty.
                        result = false;
                        validationErrors.Add($"Спортсмен №{row - headerIndex}: Не указан тренер спортсмена.");
                    }

                    // result is never reset, so a failure on the team names stops the loop after
                    // the first athlete row.
                    if (!result)
                        return result;
                }
                return result;
            }

            // Reached when the sheet has no rows after the header.
            return false;
        }

        /// <summary>
        /// Returns false when a team in the given list already has the same name. The name is
        /// compared after the angle brackets are changed to double quotes, spaces are trimmed and
        /// case is ignored. This is the same form ParseTeamResult stores.
        /// </summary>
        public bool CanBeProcessed(ExcelWorksheet worksheet, IEnumerable<Team> teams)
        {
            // Angle brackets are changed to double quotes here exactly as in ParseTeamResult, so
            // the two names compare in the same form.
            var teamName = worksheet.Cells[2, 2].Text.ToString().Replace("<", "\"").Replace(">", "\"");

            if (teams.FirstOrDefault(t => t.Name.Trim().ToLower() == teamName.Trim().ToLower()) != null)
                return false;

            return true;
        }

        public Team ParseTeamResult(ExcelWorksheet worksheet, Guid tournamentId)
        {
            var headerIndex = base.GetRowIndexForTableHeader(worksheet);
            // The tournament's format flags decide below which format assessments an athlete gets.
            var tournament = TournamentService.GetTournament(tournamentId);

            var team = new Team
            {
                Id = Guid.NewGuid(),
                Name = worksheet.Cells[2, 2].Text.ToString().Replace("<", "\"").Replace(">", "\""),
                ShortName = worksheet.Cells[3, 2].Text.ToString().Replace("<", "\"").Replace(">", "\""),
                TournamentId = tournamentId,
            };

            // The loop starts right after the header found by GetRowIndexForTableHeader and runs
            // only when rows follow it.
            if (worksheet.Dimension.End.Row > headerIndex)
            {
                for (int row = headerIndex + 1; row <= worksheet.Dimension.End.Row; row++)
                {
                    // As in ValidateDocumentInfo, three empty rows end the list; one or two blank
                    // rows between athletes are skipped.
                    if (IsRowEmpty(worksheet, row))
                    {
                        if (IsRowEmpty(worksheet, row + 1) && IsRowEmpty(worksheet, row + 2)) break;
                        continue;
                    }

                    var sportsman = new Sportsman()
                    {
                        Id = Guid.NewGuid(),
                    };
                    TeamRepresentitive coach;

                    // The cleaned name is stored as FIO and also split into three parts. Each part
                    // is trimmed before it is stored.
                    var fullName = (worksheet.Cells[row, 1].Text?.ToString().Trim()).FormatFio();
                    sportsman.FIO = fullName;
                    var derivedFullName = GlobalHelper.ParseFullName(fullName);
                    sportsman.LastName = derivedFullName.Item1.Trim();
                    sportsman.FirstName = derivedFullName.Item2.Trim();
                    sportsman.MiddleName = derivedFullName.Item3.Trim();

                    // Any value other than 'м' becomes Female. It relies on ValidateDocumentInfo
                    // having limited the column to 'м' or 'ж'.
                    sportsman.Gender = worksheet.Cells[row, 2].Text?.ToString().Trim().ToLower() == "м" ? Gender.Male : Gender.Female;
                    // This assumes the date was already checked. An unparsable date here throws
                    // and stops the whole import.
                    sportsman.DateOfBirth = Convert.ToDateTime(worksheet.Cells[row, 3].Text.ToString().Trim());

                    var weightStr = worksheet.Cells[row, 4].Text?.ToString().Trim().Replace(",", ".");
                    // Weight is stored as an integer after multiplying by 1000. For example,
                    // "72,5" becomes "72.5", then 72.5 × 1000 = 72500.
                    sportsman.CurrentWeight = Convert.ToInt32((Convert.ToDouble(weightStr, new CultureInfo("en-US")) * 1000d));
                    // A key above -1 means the cell text was found in the configured qualification
                    // set. The stored name then comes from the settings; otherwise the raw cell
                    // text is kept and the value stays at the returned key.
                    var qualificationKey = FindQualificationKey(worksheet.Cells[row, 5].Text?.ToString().Trim(), App.SportSettings.SportQualification);
                    sportsman.SportQualificationValue = qualificationKey;
                    if (qualificationKey > -1)
                        sportsman.Rang = App.SportSettings.SportQualification[qualificationKey];
                    else
                        sportsman.Rang = worksheet.Cells[row, 5].Text?.ToString().Trim();

                    var techQualificationKey = FindQualificationKey(worksheet.Cells[row, 6].Text?.ToString().Trim(), App.SportSettings.TechQualification);
                    sportsman.TechQualificationValue = techQualificationKey;
                    if (techQualificationKey > -1)
                        sportsman.SubRang = App.SportSettings.TechQualification[techQualificationKey];
                    else
                        sportsman.SubRang = worksheet.Cells[row, 6].Text?.ToString().Trim();

                    if (sportsman.TournamentFormatAssessments == null)
                    {
                        sportsman.TournamentFormatAssessments = new List<TournamentFormatAssessment>();
                    }

                    // An assessment is added only when the tournament has that format selected and
                    // the matching column (7 for combat, 8 for individual pattern) is not empty.
                    // The text in the cell does not matter.
                    if (tournament.IsFightFormatSelected)
                    {
                        if (!string.IsNullOrEmpty(worksheet.Cells[row, 7].Text?.Trim()))
                        {
                            sportsman.TournamentFormatAssessments.Add(new TournamentFormatAssessment()
                            {
                                Id = Guid.Empty,
                                SportsmanId = sportsman.Id,
                                FormatAssessment = FormatAssessment.Combat,
                                IsActive = true
                            });
                        }
                    }

                    if (tournament.IsPatternFormatSelected)
                    {
                        if (!string.IsNullOrEmpty(worksheet.Cells[row, 8].Text?.Trim()))
                        {
                            sportsman.TournamentFormatAssessments.Add(new TournamentFormatAssessment()
                            {
                                Id = Guid.Empty,
                                SportsmanId = sportsman.Id,
                                FormatAssessment = FormatAssessment.PatternIndividual,
                                IsActive = true
                            });
                        }
                    }

                    string coachFullName = (worksheet.Cells[row, 9].Text?.ToString().Trim()).FormatFio();
                    // Coaches are shared across athletes of the same team by exact match on the
                    // formatted name. The first row that names a coach creates them, and later
                    // rows reuse that record.
                    coach = team.TeamMembers.FirstOrDefault(c => c.FullName == coachFullName);

                    if (coach == null)
                    {
                        coach = new TeamRepresentitive()
                        {
                            Id = Guid.NewGuid(),
                            TeamId = team.Id,
                        };
                        coach.Statuses = new List<MemberStatus>();
                        coach.Statuses.Add(MemberStatus.Coach);
                        // The name is split on single spaces into last, first and middle names.
                        // Extra parts are dropped, and missing parts become empty strings.
                        var parts = coachFullName.Split(' ');

                        if (parts.Length > 0)
                        {
                            coach.LastName = parts.Length > 0 ? parts[0] : string.Empty;
                            coach.FirstName = parts.Length > 1 ? parts[1] : string.Empty;
                            coach.MiddleName = parts.Length > 2 ? parts[2] : string.Empty;
                        }
                    }

                    sportsman.CoachId = coach.Id;
                    // The athlete is linked to the coach both by CoachId and by membership in the
                    // coach's Sportsmen collection.
                    coach.Sportsmen.Add(sportsman);

                    // Only a newly created coach is missing from TeamMembers at this point, so
                    // each coach is added to the team once.
                    if (team.TeamMembers.FirstOrDefault(c => c.FullName == coachFullName) == null)
                    {
                        team.TeamMembers.Add(coach);
                    }

                    sportsman.ExtraCoach = (worksheet.Cells[row, 10].Text?.ToString().Trim()).FormatFio();
                    sportsman.City = worksheet.Cells[row, 11].Text?.ToString().Trim();
                    sportsman.School = worksheet.Cells[row, 12].Text?.ToString().Trim();
                }
            }

            return team;
        }

        /// <summary>
        /// A row is empty when every cell up to the last used column has empty text. Both the
        /// list-end test and the blank-row skipping depend on this check.
        /// </summary>
        private bool IsRowEmpty(ExcelWorksheet ws, int row)
        {
            for (int col = 1; col <= ws.Dimension.End.Column; col++)
            {
                if (!string.IsNullOrEmpty(ws.Cells[row, col].Text))
                    return false;
            }
            return true;
        }
    }
}
