/*
 * Checks and reads a version 1.0 team-entry Excel sheet. Rows 2 and 3 hold the full and short team
 * names, and a header row found by the base class is followed by one athlete per row across ten
 * fixed columns. ValidateFileStructure checks the labels, ValidateDocumentInfo checks the athlete
 * values, CanBeProcessed rejects a team whose name is already taken, and ParseTeamResult builds
 * the Team with its athletes and coaches. All checks append messages to one shared error list that
 * GetValidationErrors exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Models;
using OfficeOpenXml;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;

namespace TournamentAssistant.App.Infrastracture.Validators
{
    /// <summary>
    /// Версия шаблона 1.0 
    /// </summary>
    public class VersionOneValidator : BaseValidator, IExcelValidator
    {
        /// <summary>
        /// Errors build up across every validation call on the same instance and are never cleared
        /// here. GetValidationErrors hands back this same list, not a copy.
        /// </summary>
        private List<string> validationErrors = new List<string>();

        /// <summary>
        /// Reports which import template this validator handles, so a caller can choose it by
        /// version.
        /// </summary>
        public ImportFileVersion Version 
        {
            get
            {
                return ImportFileVersion.Version1;
            }

        }

        public List<string> GetValidationErrors()
        {
            return this.validationErrors;
        }

        /// <summary>
        /// Checks only the labels, not the data. Column A of rows 2 and 3 must contain the
        /// full-name and short-name captions, compared in lower case as substrings. The header row
        /// must carry the ten expected captions in columns A to J.
        /// </summary>
        public bool ValidateFileStructure(ExcelWorksheet ws)
        {
            var isFileCorrect = true;
            if (ws.Cells[2, 1].Value == null || !ws.Cells[2, 1].Value.ToString().ToLower().Contains("полное название"))
            {
                isFileCorrect = false;
                this.validationErrors.Add("Ошибка шаблона. Полное название команды должно указыватсья на второй строке");
            }
            if (ws.Cells[3, 1].Value == null || !ws.Cells[3, 1].Value.ToString().ToLower().Contains("краткое название"))
            {
                isFileCorrect = false;
                this.validationErrors.Add("Ошибка шаблона. Краткое название команды должно указыватсья на третьей строке");
            }


            // A result of -1 means no header row was found.
            var headerRowIndex = GetRowIndexForTableHeader(ws);
            if (headerRowIndex == -1)
            {
                isFileCorrect = false;
                this.validationErrors.Add("Шаблон не содержит таблицы с данными для импорта.");
                // With no header row there is nothing to check the columns against, so the method
                // returns before the column test.
                return isFileCorrect;
            }

            // Each caption must appear as a lower-cased substring in its own column, so the order
            // is fixed. A null cell or any missing caption yields one shared error message, not
            // one per column.
            if (ws.Cells[headerRowIndex, 1].Value == null || !ws.Cells[headerRowIndex, 1].Value.ToString().ToLower().Trim().Contains("фио") ||
                   ws.Cells[headerRowIndex, 2].Value == null || !ws.Cells[headerRowIndex, 2].Value.ToString().ToLower().Contains("пол") ||
                   ws.Cells[headerRowIndex, 3].Value == null || !ws.Cells[headerRowIndex, 3].Value.ToString().ToLower().Contains("дд.мм.гггг") ||
                   ws.Cells[headerRowIndex, 4].Value == null || !ws.Cells[headerRowIndex, 4].Value.ToString().ToLower().Contains("вес") ||
                   ws.Cells[headerRowIndex, 5].Value == null || !ws.Cells[headerRowIndex, 5].Value.ToString().ToLower().Trim().Contains("разряд") ||
                   ws.Cells[headerRowIndex, 6].Value == null || !ws.Cells[headerRowIndex, 6].Value.ToString().ToLower().Trim().Contains("подразряд") ||
                   ws.Cells[headerRowIndex, 7].Value == null || !ws.Cells[headerRowIndex, 7].Value.ToString().ToLower().Contains("первый тренер") ||
                   ws.Cells[headerRowIndex, 8].Value == null || !ws.Cells[headerRowIndex, 8].Value.ToString().ToLower().Contains("второй тренер") ||
                   ws.Cells[headerRowIndex, 9].Value == null || !ws.Cells[headerRowIndex, 9].Value.ToString().ToLower().Contains("город") ||
                   ws.Cells[headerRowIndex, 10].Value == null || !ws.Cells[headerRowIndex, 10].Value.ToString().ToLower().Contains("клуб"))
            {
                isFileCorrect = false;
                this.validationErrors.Add("Шаблон имеет неправильный набор и последовательность колонок.");
            }

            return isFileCorrect;
        }

        /// <summary>
        /// Checks the team names in column B and each athlete row below the header. It returns
        /// false at the first athlete row that has any error.
        /// </summary>
        public bool ValidateDocumentInfo(ExcelWorksheet ws)
        {
            var headerRowIndex = GetRowIndexForTableHeader(ws);
            if (headerRowIndex == -1)
            {
                validationErrors.Add("Шаблон не содержит таблицы с данными для импорта.");
                return false;
            }
            var isDocumentValid = true;

            // Only a null cell value counts as missing here. A cell that holds an empty string
            // passes.
            if (ws.Cells[2, 2].Value?.ToString() == null)
            {
                isDocumentValid = false;
                validationErrors.Add($"Не заполнено полное название команды.");
            }
            if (ws.Cells[3, 2].Value?.ToString() == null)
            {
                isDocumentValid = false;
                validationErrors.Add($"Не заполнено краткое название команды.");
            }

            // If nothing lies below the header, the method returns false at the end without adding
            // any error message.
            if (ws.Dimension.End.Row > headerRowIndex)
            {
                for (int j = headerRowIndex + 1; j <= ws.Dimension.End.Row; j++)
                {

                    // Three empty rows in a row end the list. If they start right under the
                    // header, the list is reported empty. Unlike the parsing loop, a single blank
                    // row here falls through to the field checks below.
                    if (IsRowEmpty(ws, j) && IsRowEmpty(ws, j + 1) && IsRowEmpty(ws, j + 2))
                    {
                        if (j == headerRowIndex + 1)
                        {
                            validationErrors.Add("Список спортсменов пуст.");
                            isDocumentValid = false;
                        }
                        break;
                    }

                    //проверяем ФИО спортсмена
                    if (string.IsNullOrEmpty(ws.Cells[j, 1].Text?.ToString().Trim()))
                    {
                        isDocumentValid = false;
                        validationErrors.Add($"Спортсмен №{j - headerRowIndex}:  Не заполнено ФИО спортсмена.");
                    }

                    //проверяем пол спортсмена
                    if (string.IsNullOrEmpty(ws.Cells[j, 2].Text?.ToString()))
                    {
                        isDocumentValid = false;
                        validationErrors.Add($"Спортсмен №{j - headerRowIndex}:  Не заполнен пол спортсмена.");
                    }
                    else
                    {
                        // After trimming and lower-casing, only "м" or "ж" is accepted.
                        var gender = ws.Cells[j, 2].Text?.ToString().Trim().ToLower();
                        if (!(gender.Equals("м") || gender.Equals("ж")))
                        {
                            isDocumentValid = false;
                            validationErrors.Add($"Спортсмен №{j - headerRowIndex}:  Некорректно заполнен пол спортсмена. Используйте 'м' или 'ж'.");
                        }
                    }
                    //проверяем дату рождения спортсмена
                    if (!DateTime.TryParse(ws.Cells[j, 3].Text?.ToString().Trim(), out var value))
                    {
                        isDocumentValid = false;
                        validationErrors.Add($"Спортсмен №{j - headerRowIndex}:  Некорректно заполнена дата рождения спортсмена.");
                    }

                    //проверяем вес спортсмена
                    try
                    {
                        if (string.IsNullOrEmpty(ws.Cells[j, 4].Text?.ToString()))
                        {
                            validationErrors.Add($"Спортсмен №{j - headerRowIndex}:  Некорректно указан текущий вес спортсмена.");
                            isDocumentValid = false;
                        }
                        else
                        {
                            var weight = Convert.ToDouble(ws.Cells[j, 4].Text?.ToString().Trim().Replace(",", "."), new System.Globalization.CultureInfo("en-US"));
                        }
                    }
                    catch (Exception e)
                    {
                        isDocumentValid = false;
                        validationErrors.Add($"Спортсмен №{j - headerRowIndex}:  Некорректно указан текущий вес спортсмена.");
                    }


                    if (string.IsNullOrEmpty(ws.Cells[j, 7].Text?.ToString()))
                    {
                        isDocumentValid = false;
                        validationErrors.Add($"Спортсмен №{j - headerRowIndex}:  Не указан тренер спортсмена.");
                    }

                    // This flag also carries any team-name errors from above, so a missing team
                    // name stops the loop after the first athlete row.
                    if (!isDocumentValid)
                    {
                        return isDocumentValid;
                    }

                }
                return isDocumentValid;
            }
            return false;
        }

        /// <summary>
        /// Returns false when the team list already holds a team with the same name. Names are
        /// compared after trimming and lower-casing, and the sheet name first has "&lt;" and "&gt;"
        /// replaced with double quotes, the same way ParseTeamResult builds Team.Name.
        /// </summary>
        public bool CanBeProcessed(ExcelWorksheet worksheet, IEnumerable<Team> teams)
        {
            var name = worksheet.Cells[2, 2].Text.ToString().Replace("<", "\"").Replace(">", "\"");
            if (teams.FirstOrDefault(t => t.Name.Trim().ToLower() == name.Trim().ToLower()) != null)
            {
                return false;
            }

            return true;

        }

        public Team ParseTeamResult(ExcelWorksheet worksheet, Guid tournamentId)
        {
            var headerRowIndex = GetRowIndexForTableHeader(worksheet);

            var team = new Team
            {
                Id = Guid.NewGuid(),
                Name = worksheet.Cells[2, 2].Text.ToString().Replace("<", "\"").Replace(">", "\""),
                ShortName = worksheet.Cells[3, 2].Text.ToString().Replace("<", "\"").Replace(">", "\""),
                TournamentId = tournamentId
            };

            if (worksheet.Dimension.End.Row > headerRowIndex)
            {
                for (var j = headerRowIndex + 1; j <= worksheet.Dimension.End.Row; j++)
                {
                    // As in the document check, three empty rows end the athlete list; one or two
                    // blank rows between athletes are skipped.
                    if (this.IsRowEmpty(worksheet, j))
                    {
                        if (this.IsRowEmpty(worksheet, j + 1) && this.IsRowEmpty(worksheet, j + 2))
                        {
                            break;
                        }
                        continue;
                    }

                    // Every non-empty row becomes a new Sportsman with its own Guid.
                    var sportsman = new Sportsman { Id = Guid.NewGuid() };
                    // Version 1 has no format columns: each athlete fights, as a site team's athlete
                    // without entries does, with one active Combat assessment with an empty Id.
                    sportsman.TournamentFormatAssessments.Add(new TournamentFormatAssessment()
                    {
                        Id = Guid.Empty,
                        SportsmanId = sportsman.Id,
                        FormatAssessment = FormatAssessment.Combat,
                        IsActive = true
                    });


                    var fioValue = worksheet.Cells[j, 1].Text?.ToString().Trim();
                    // The name is normalised first. The three parts from ParseFullName are then
                    // taken in order as last, first and middle name.
                    var formatedFio = GlobalHelper.FormatFio(fioValue);
                    sportsman.FIO = formatedFio;
                    var fioParts = GlobalHelper.ParseFullName(formatedFio);
                    sportsman.LastName = fioParts.Item1.Trim();
                    sportsman.FirstName = fioParts.Item2.Trim();
                    sportsman.MiddleName = fioParts.Item3.Trim();
                    // Any value other than "м" becomes Female. The document check allows only "м"
                    // and "ж".
                    sportsman.Gender = worksheet.Cells[j, 2].Text?.ToString().Trim().ToLower() == "м" ? Gender.Male : Gender.Female;
                    sportsman.DateOfBirth = Convert.ToDateTime(worksheet.Cells[j, 3].Text.ToString().Trim());

                    var weightString = worksheet.Cells[j, 4].Text?.ToString().Trim().Replace(",", ".");
                    // The weight is scaled by 1000 and rounded to an int. For example, "72,5"
                    // becomes 72.5 and then 72500.
                    sportsman.CurrentWeight = Convert.ToInt32(Convert.ToDouble(weightString, new System.Globalization.CultureInfo("en-US")) * 1000);

                    // A key above -1 means the text matched an entry in the configured sport
                    // qualifications, and the stored name comes from that table. Otherwise the raw
                    // cell text is kept as the rank.
                    var sportskey = FindQualificationKey(worksheet.Cells[j, 5].Text?.ToString().Trim(), App.SportSettings.SportQualification);
                    sportsman.SportQualificationValue = sportskey;
                    if (sportskey > -1)
                    {
                        sportsman.Rang = App.SportSettings.SportQualification[sportskey];
                    }
                    else
                    {
                        sportsman.Rang = worksheet.Cells[j, 5].Text?.ToString().Trim();
                    }

                    // The sub-rank is resolved the same way against the technical qualification
                    // table.
                    var techKey = FindQualificationKey(worksheet.Cells[j, 6].Text?.ToString().Trim(), App.SportSettings.TechQualification);
                    sportsman.TechQualificationValue = techKey;
                    if (techKey > -1)
                    {
                        sportsman.SubRang = App.SportSettings.TechQualification[techKey];
                    }
                    else
                    {
                        sportsman.SubRang = worksheet.Cells[j, 6].Text?.ToString().Trim();
                    }


                    // Coaches are shared within the team by their formatted full name. The first
                    // athlete naming a coach creates the representative, and later athletes naming
                    // the same coach are attached to it.
                    var coachFullName = GlobalHelper.FormatFio(worksheet.Cells[j, 7].Text?.ToString().Trim());
                    var coach = team.TeamMembers.FirstOrDefault(c => c.FullName == coachFullName);
                    if (coach == null)
                    {

                        //тренера нету, поэтому создаем его
                        coach = new TeamRepresentitive
                        {
                            Id = Guid.NewGuid(),
                            TeamId = team.Id,
                            Statuses = new List<MemberStatus> { MemberStatus.Coach }
                        };


                        // The name is split on single spaces. "Иванов Иван Иванович" gives the
                        // last, first and middle names in that order. With only two words, the
                        // middle name is empty.
                        var coachFIOParts = coachFullName.Split(' ');

                        if (coachFIOParts.Length > 0)
                        {
                            coach.LastName = coachFIOParts.Length > 0 ? coachFIOParts[0] : string.Empty;
                            coach.FirstName = coachFIOParts.Length > 1 ? coachFIOParts[1] : string.Empty;
                            coach.MiddleName = coachFIOParts.Length > 2 ? coachFIOParts[2] : string.Empty;
                        }

                    }

                    sportsman.CoachId = coach.Id;
                    coach.Sportsmen.Add(sportsman);

                    // The coach is added to the team only if no member with this full name is
                    // listed yet, so a reused coach is not added twice.
                    if (team.TeamMembers.FirstOrDefault(c => c.FullName == coachFullName) == null)
                    {
                        team.TeamMembers.Add(coach);
                    }

                    // The second coach is kept only as formatted text on the athlete. No team
                    // member record is created for it.
                    sportsman.ExtraCoach = GlobalHelper.FormatFio(worksheet.Cells[j, 8].Text?.ToString().Trim()); ;

                    sportsman.City = worksheet.Cells[j, 9].Text?.ToString().Trim();
                    sportsman.School = worksheet.Cells[j, 10].Text?.ToString().Trim();
                }
            }

            return team;
        }

        /// <summary>
        /// A row counts as empty when every cell up to the sheet's last used column has empty
        /// display text. Only the Text value is checked, not the underlying Value.
        /// </summary>
        private bool IsRowEmpty(ExcelWorksheet ws, int row)
        {
            for (int i = 1; i <= ws.Dimension.End.Column; i++)
            {
                if (!string.IsNullOrEmpty(ws.Cells[row, i].Text))
                {
                    return false; // Found a non-empty cell
                }
            }
            return true; // All cells are empty
        }

       

    }
}
