/*
 * Tests the two team application validators against workbooks written in memory with EPPlus.
 * Workbook lays out a sheet named "Заявка" as the template does, saves it and opens it again, so
 * the validators read what a saved file holds. Header and Row hand out copies of the version's
 * column titles and one valid sportsman, and each test breaks one thing in a copy. Each check gets
 * its own validator instance, and the errors are asserted on that same instance after its checks.
 */
using System.IO;
using System.Linq;
using OfficeOpenXml;
using TournamentAssistant.App.Infrastracture.Validators;
using TournamentAssistant.Core.Models;
using Xunit;

namespace TournamentAssistant.App.Tests
{
    /// <summary>
    /// The checks of the team application workbooks that need no tournament: file structure,
    /// document info and a team already imported. Versions: 1 (ten columns) and 2 (twelve).
    /// </summary>
    public class ExcelValidatorsTests
    {
        /// <summary>
        /// Version 2 adds the Поединки and Форм. компл. columns after the qualifications and
        /// renames the two qualification columns; the order of the titles is checked as well as
        /// their set.
        /// </summary>
        private static readonly string[] HeaderV1 = { "ФИО", "Пол", "Дата рождения (дд.мм.гггг)", "Вес", "Разряд", "Подразряд", "Первый тренер", "Второй тренер", "Город", "Клуб" };
        private static readonly string[] HeaderV2 = { "ФИО", "Пол", "Дата рождения (дд.мм.гггг)", "Вес", "Спортивная квалификация", "Техническая квалификация", "Поединки", "Форм. компл.", "Первый тренер", "Второй тренер", "Город", "Клуб" };
        /// <summary>
        /// The date is written as text in ISO form and the weight with a decimal comma. Both are
        /// expected to pass the document check, as the first test asserts.
        /// </summary>
        private static readonly string[] RowV1 = { "Иванов Иван Иванович", "м", "2010-02-01", "42,5", "1 кю", "", "Петров Пётр Петрович", "", "Москва", "Юность" };
        private static readonly string[] RowV2 = { "Иванов Иван Иванович", "м", "2010-02-01", "42,5", "1 гып", "", "+", "+", "Петров Пётр Петрович", "", "Москва", "Юность" };

        /// <summary>
        /// Feeds the theories, so each of them runs once for version 1 and once for version 2.
        /// </summary>
        public static TheoryData<int> Versions => new TheoryData<int> { 1, 2 };

        /// <summary>
        /// Any version other than 1 gets the version 2 validator.
        /// </summary>
        private static IExcelValidator Validator(int version) => version == 1 ? (IExcelValidator)new VersionOneValidator() : new VersionTwoValidator();

        /// <summary>
        /// The copy lets a test swap or blank cells without changing the shared static arrays that
        /// other tests read.
        /// </summary>
        private static string[] Header(int version) => (string[])(version == 1 ? HeaderV1 : HeaderV2).Clone();

        private static string[] Row(int version) => (string[])(version == 1 ? RowV1 : RowV2).Clone();

        /// <summary>
        /// Writes a workbook like the application template (team names on rows 2 and 3, the table
        /// header on row 5) and opens it again from the saved bytes.
        /// </summary>
        private static ExcelWorksheet Workbook(string[] header, params string[][] rows)
        {
            // Saving to bytes and opening a new package from them means the cells are read back as
            // a file would give them, not as the writing package holds them.
            byte[] bytes;
            using (var package = new ExcelPackage())
            {
                var ws = package.Workbook.Worksheets.Add("Заявка");
                // Row 4 is left empty between the team names and the table header.
                ws.Cells[1, 1].Value = "Заявка на участие";
                ws.Cells[2, 1].Value = "Полное название команды";
                ws.Cells[2, 2].Value = "Динамо Москва";
                ws.Cells[3, 1].Value = "Краткое название команды";
                ws.Cells[3, 2].Value = "Динамо";
                for (var col = 0; col < header.Length; col++)
                {
                    ws.Cells[5, col + 1].Value = header[col];
                }

                for (var row = 0; row < rows.Length; row++)
                {
                    for (var col = 0; col < rows[row].Length; col++)
                    {
                        // An empty string is stored as no value, so the cell is truly empty. That
                        // is what makes the blank rows of the empty-list test count as empty rows.
                        ws.Cells[6 + row, col + 1].Value = rows[row][col] == string.Empty ? null : rows[row][col];
                    }
                }

                bytes = package.GetAsByteArray();
            }

            return new ExcelPackage(new MemoryStream(bytes)).Workbook.Worksheets["Заявка"];
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void A_filled_template_passes_the_structure_and_document_checks(int version)
        {
            // Two identical sportsmen still pass both checks.
            var ws = Workbook(Header(version), Row(version), Row(version));
            var validator = Validator(version);

            Assert.True(validator.ValidateFileStructure(ws));
            Assert.True(validator.ValidateDocumentInfo(ws));
            Assert.Empty(validator.GetValidationErrors());
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void Columns_out_of_order_or_no_table_fail_the_structure_check(int version)
        {
            var header = Header(version);
            // Swaps the last two titles, for example Город and Клуб, so the set of columns is
            // right but the order is not.
            var last = header.Length - 1;
            (header[last], header[last - 1]) = (header[last - 1], header[last]);
            var swapped = Validator(version);
            var noTable = Validator(version);

            Assert.False(swapped.ValidateFileStructure(Workbook(header, Row(version))));
            Assert.Equal(new[] { "Шаблон имеет неправильный набор и последовательность колонок." }, swapped.GetValidationErrors());
            // A header row made of a single unknown title is reported as no table at all, not as
            // wrong columns.
            Assert.False(noTable.ValidateFileStructure(Workbook(new[] { "Спортсмены" })));
            Assert.Equal(new[] { "Шаблон не содержит таблицы с данными для импорта." }, noTable.GetValidationErrors());
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void A_wrong_gender_weight_or_date_fails_the_document_check_at_its_sportsman(int version)
        {
            // Three faults in one row: the gender "x", a date with day 32 and month 13, and a
            // weight written as a word. The row is the second of three, so each of the three
            // errors must carry "Спортсмен №2:", which numbers sportsmen from 1 within the list.
            var bad = Row(version);
            bad[1] = "x";
            bad[2] = "32.13.2010";
            bad[3] = "сорок";
            var validator = Validator(version);

            Assert.False(validator.ValidateDocumentInfo(Workbook(Header(version), Row(version), bad, Row(version))));

            var errors = validator.GetValidationErrors();
            Assert.Equal(3, errors.Count);
            Assert.All(errors, e => Assert.StartsWith("Спортсмен №2:", e));
            Assert.Contains(errors, e => e.Contains("Используйте 'м' или 'ж'"));
            Assert.Contains(errors, e => e.Contains("дата рождения"));
            Assert.Contains(errors, e => e.Contains("вес"));
        }

        /// <summary>
        /// The list ends at three empty rows; here they follow the header at once.
        /// </summary>
        [Theory]
        [MemberData(nameof(Versions))]
        public void An_empty_list_fails_the_document_check(int version)
        {
            var validator = Validator(version);

            // The three empty arrays write nothing, so rows 6 to 8 are blank and "Итого" lands in
            // A9, beyond where the list stops; the list therefore holds no sportsman.
            Assert.False(validator.ValidateDocumentInfo(Workbook(Header(version), new string[0], new string[0], new string[0], new[] { "Итого" })));
            Assert.Equal(new[] { "Список спортсменов пуст." }, validator.GetValidationErrors());
        }

        [Fact]
        public void A_version_2_pattern_entry_needs_a_qualification()
        {
            // Index 4 is the Спортивная квалификация column in the version 2 layout. Single
            // requires that clearing it yields exactly one error.
            var row = Row(2);
            row[4] = string.Empty;
            var validator = new VersionTwoValidator();

            Assert.False(validator.ValidateDocumentInfo(Workbook(Header(2), row)));
            Assert.Contains("не указана квалификация", validator.GetValidationErrors().Single());
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void A_team_already_imported_under_the_same_name_is_not_processed(int version)
        {
            var ws = Workbook(Header(version), Row(version));
            var validator = Validator(version);

            // The short name "Динамо" in the list does not block the import, but " динамо МОСКВА "
            // does. The test therefore expects the full name from B2 to be compared, ignoring case
            // and surrounding spaces.
            Assert.True(validator.CanBeProcessed(ws, new[] { new Team { Name = "Динамо" }, new Team { Name = "Спартак" } }));
            Assert.False(validator.CanBeProcessed(ws, new[] { new Team { Name = "Спартак" }, new Team { Name = " динамо МОСКВА " } }));
        }
    }
}
