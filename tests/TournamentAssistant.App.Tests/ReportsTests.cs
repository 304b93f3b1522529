/*
 * Builds one tournament in a freshly recreated database and checks the XAML that the report
 * definitions in Assets\Templates\default produce from it. ReportsFixture imports the teams and
 * sportsmen with ImportService, assigns the pattern and weight categories through
 * TournamentService, draws and saves every category with BracketsHelper, and so fixes the data
 * that every test reads. The tests compare page counts, names and headings in the generated
 * FixedDocument with models that ReportManager returns for the same tournament, and reuse
 * BracketTemplatesTests.Token to find markup left unfilled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TournamentAssistant.App.Infrastracture.UI;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Reporting;
using TournamentAssistant.Core.Services;
using Xunit;

namespace TournamentAssistant.App.Tests
{
    /// <summary>
    /// A tournament imported into an empty test database: four weight categories of 5, 12, 20 and
    /// 40 athletes on area 1, drawn with the one-third-place and both consolation schemas, and a
    /// pattern category of four, drawn and played.
    /// </summary>
    public class ReportsFixture
    {
        /// <summary>
        /// Sizes and Schemas pair by index, and the schema is later looked up by a category's
        /// athlete count, so the sizes must stay distinct.
        /// </summary>
        public static readonly int[] Sizes = { 5, 12, 20, 40 };
        public static readonly ExecutionSchema[] Schemas = { ExecutionSchema.SingleEliminationOneThirdPlace, ExecutionSchema.СonsolationFromFinalists, ExecutionSchema.СonsolationFromSemiFinalists, ExecutionSchema.SingleEliminationOneThirdPlace };

        public Guid TournamentId { get; } = Guid.NewGuid();

        /// <summary>
        /// Last names of all weight-category athletes, looked for in the brackets report.
        /// </summary>
        public List<string> Athletes { get; } = new List<string>();

        /// <summary>
        /// The order of this list gives the sortition numbers and, through them, the pattern
        /// places: Узоров is 1 and Хёнов is 4.
        /// </summary>
        public List<string> PatternAthletes { get; } = new List<string> { "Узоров", "Формов", "Тулев", "Хёнов" };

        public ReportsFixture()
        {
            // The definitions, and the templates they load, are read from paths relative to the
            // working directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            using (var context = new TournamentContext())
            {
                // Drops the database the context connects to and forces it to be created again, so
                // every run starts from empty tables.
                context.Database.Delete();
                context.Database.Initialize(true);
            }

            // The quotes and '&' in the name test escaping; the reports are expected to show it
            // upper-cased with the double quotes turned into apostrophes.
            var tournament = new Tournament
            {
                Id = TournamentId, Name = "Кубок \"Юности\" & города", City = "Минск", Address = "ул. Спортивная, 1", Organizer = "Федерация",
                StartDate = new DateTime(2024, 5, 1), FinishDate = new DateTime(2024, 5, 2), TournamentType = TournamentType.SingleEliminationOneThirdPlace,
                IsFightFormatAllowed = true, IsPatternFormatAllowed = true, MainJudge = "Петров Пётр Петрович", ChiefSecretary = "Сидорова Анна Ивановна"
            };
            tournament.JudgeTitles.Add(new JudgeTitle { Id = Guid.NewGuid(), Name = "Главный судья", ShortName = "ГС", Order = -2 });
            tournament.JudgeTitles.Add(new JudgeTitle { Id = Guid.NewGuid(), Name = "Главный секретарь", ShortName = "ГСК", Order = -1 });
            tournament.PatternCategories.Add(new PatternCategory { Id = Guid.NewGuid(), Name = "Юниоры ФК", Gender = Gender.Male, MinAge = 10, MaxAge = 40, MinValue = 1, MaxValue = 10, IsBracketsExecutionType = true });
            tournament.WeightCategories.Add(new WeightCategory { Id = Guid.NewGuid(), Name = "Юниоры", Gender = Gender.Male, MinAge = 10, MaxAge = 40, WeightRange = "50, 60, 70, 80" });

            // ToList runs the lambda exactly once per coach, so each of the four teams is added to
            // the tournament only once.
            var coaches = Enumerable.Range(1, 4).Select(t =>
            {
                var coach = new TeamRepresentitive { Id = Guid.NewGuid(), FirstName = "Тренер", LastName = $"Тренеров{t}", Statuses = { MemberStatus.Coach } };
                tournament.Teams.Add(new Team { Id = Guid.NewGuid(), TournamentId = TournamentId, Name = $"Клуб {t}", ShortName = $"Клуб {t}", City = "Минск", TeamMembers = { coach } });
                return coach;
            }).ToList();

            var weights = new Dictionary<Guid, int>();
            var number = 0;

            // number runs on across the groups, from 0 to 76 for 5 + 12 + 20 + 40 athletes. The
            // :00 format gives last names from Спортсменов00 to Спортсменов76, and group index i
            // gets the weight 45000 + i * 10000.
            foreach (var (size, index) in Sizes.Select((s, i) => (s, i)))
            {
                for (var i = 0; i < size; i++, number++)
                {
                    var sportsman = new Sportsman
                    {
                        Id = Guid.NewGuid(), FirstName = "Иван", LastName = $"Спортсменов{number:00}", Gender = Gender.Male, DateOfBirth = new DateTime(2005, 1, 1),
                        CurrentWeight = 45000 + index * 10000, TournamentFormatAssessments = { new TournamentFormatAssessment { FormatAssessment = FormatAssessment.Combat, IsActive = true, Confirmed = true } }
                    };
                    // Athletes are dealt round-robin to the four coaches' teams.
                    coaches[number % 4].Sportsmen.Add(sportsman);
                    // Weights are kept by id because the weight categories exist only after the
                    // import, when each athlete is assigned to one.
                    weights.Add(sportsman.Id, sportsman.CurrentWeight);
                    Athletes.Add(sportsman.LastName);
                }
            }

            // ToList runs the Select at once, so the pattern athletes are added to the first coach
            // before the import.
            var patternIds = PatternAthletes.Select(name =>
            {
                var sportsman = new Sportsman
                {
                    Id = Guid.NewGuid(), FirstName = "Пётр", LastName = name, Gender = Gender.Male, DateOfBirth = new DateTime(2005, 1, 1),
                    TournamentFormatAssessments = { new TournamentFormatAssessment { FormatAssessment = FormatAssessment.PatternIndividual, IsActive = true, Confirmed = true } }
                };
                coaches[0].Sportsmen.Add(sportsman);
                return sportsman.Id;
            }).ToList();

            // The order matters: the pattern category needs imported athletes, and the weight
            // categories are only populated after the pattern category is saved.
            ImportService.ImportTournament(tournament);
            patternIds.ForEach(id => TournamentService.SetTournamentPatternCategory(id, tournament.PatternCategories[0].Id));
            TournamentService.AddUpdateTournamentPatternSettings(new PatternSettings { TournamentId = TournamentId, UseBracketsExecutionType = true });
            var pattern = TournamentService.GetActiveTournamentPatternCategories(TournamentId).Single();
            // Name holds more than the last name, so the position is found by Contains; a name not
            // found would get sortition number 0.
            pattern.BracketsInfo.SportsmenInfo.ForEach(s => s.SortitionNumber = PatternAthletes.FindIndex(n => s.Name.Contains(n)) + 1);
            BracketsHelper.BindInitialBrackets(pattern, BracketGenerationType.StandardSeeding, ExecutionSchema.SingleEliminationOneThirdPlace, false);
            BracketsHelper.SetExecutionOrder(pattern);
            pattern.BracketsInfo.SportsmenInfo.ForEach(s => s.PlaceInPatternCategory = s.SortitionNumber);
            pattern.Area = 1;
            Assert.True(TournamentService.SaveTournamentPatternCategory(pattern));
            ImportService.PopulateWeightCategories(tournament);

            var categories = TournamentService.GetTournamentCategories(TournamentId).ToList();

            foreach (var athlete in weights)
            {
                // Single throws if a weight falls in no category or in two, where a category takes
                // weights above its MinWeight and up to its MaxWeight.
                TournamentService.SetTournamentCategory(athlete.Key, categories.Single(c => c.MinWeight < athlete.Value && c.MaxWeight >= athlete.Value).Id);
            }

            foreach (var category in TournamentService.GetActiveTournamentCategories(TournamentId))
            {
                // A count that is not in Sizes gives index -1, and indexing Schemas with -1
                // throws, so every active category must hold one of the four sizes.
                category.BracketsInfo.ExecutionSchema = Schemas[Array.IndexOf(Sizes, category.BracketsInfo.SportsmenInfo.Count)];
                BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, category.BracketsInfo.ExecutionSchema, false);
                BracketsHelper.SetExecutionOrder(category);
                category.Area = 1;
                Assert.True(TournamentService.SaveTournamentCategory(category));
            }
        }
    }

    /// <summary>
    /// xUnit creates the fixture once and hands the same instance to every test of this class, so
    /// all tests read one tournament.
    /// </summary>
    public class ReportsTests : IClassFixture<ReportsFixture>
    {
        /// <summary>
        /// The definition paths use Windows separators.
        /// </summary>
        private const string Definitions = "Assets\\Templates\\default\\";
        private readonly ReportsFixture _fixture;

        public ReportsTests(ReportsFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Parsing checks that the whole report is well formed, and the root must be a
        /// FixedDocument whose child elements are taken as the pages.
        /// </summary>
        private static XElement[] Pages(string xaml)
        {
            var document = XElement.Parse(xaml);

            Assert.Equal("FixedDocument", document.Name.LocalName);

            return document.Elements().ToArray();
        }

        [Fact]
        public void The_brackets_report_holds_every_category_sheet_filled()
        {
            var categories = ReportManager.GetTournamentBracketsModel(_fixture.TournamentId).Single().Brackets;
            var xaml = TournamentDocsManager.GenerateReportFromFile(Definitions + "BracketsReportDefinition.xml", _fixture.TournamentId, null);

            // One sheet per category up to 8, two from 9 on, as the consolation schemas add one.
            Assert.Equal(new[] { 1, 2, 2, 2 }, categories.GroupBy(b => b.Order).Select(g => g.Count()));
            // The seven sheets (1 + 2 + 2 + 2) plus one more page give eight pages, which the last
            // page's "Стр. 8 из 8" also states.
            Assert.Equal(categories.Count + 1, Pages(xaml).Length);
            Assert.Empty(BracketTemplatesTests.Token.Matches(xaml));
            Assert.All(_fixture.Athletes.Concat(_fixture.PatternAthletes), a => Assert.Contains(a, xaml));
            // SecurityElement.Escape turns '&' into &amp; and the apostrophes into &apos;, which
            // is how the title must appear in the raw XAML.
            Assert.Contains(SecurityElement.Escape("КУБОК 'ЮНОСТИ' & ГОРОДА"), xaml);
            Assert.Contains("Стр. 8 из 8", xaml);
        }

        [Fact]
        public void The_pair_orders_report_holds_every_pair_to_fight()
        {
            var rounds = ReportManager.GetCategoriesPairOrdersModelOneArea(_fixture.TournamentId, null).Pairs;
            var xaml = TournamentDocsManager.GenerateReportFromFile(Definitions + "PairOrdersReportDefinition.xml", _fixture.TournamentId, new Dictionary<string, string>());

            Pages(xaml);
            // Area 1 is expected to be shown as the letter A.
            Assert.Contains("ПОРЯДОК ПОЕДИНКОВ. ПЛОЩАДКА A", xaml);
            Assert.NotEmpty(rounds);
            // Each round's heading joins the category and the round name with a dash, escaped as
            // in the markup. Pairs with no left name are not looked for.
            Assert.All(rounds, r => Assert.Contains(SecurityElement.Escape($"{r.CategoryName} — {r.RoundName}"), xaml));
            Assert.All(rounds.SelectMany(r => r.Pairs).Where(p => p.LeftName != null), p => Assert.Contains(p.LeftName, xaml));
        }

        [Fact]
        public void The_fight_protocol_holds_one_block_per_pair_over_several_pages()
        {
            // These values match the arguments given to GetFightProtocolModel after the tournament
            // id and null, so the model and the report are built from the same settings.
            var parameters = new object[] { 1, true, true, true, true, true, true, true, null };
            var model = ReportManager.GetFightProtocolModel(_fixture.TournamentId, null, 1, true, true, true, true, true, true, true, null);
            var xaml = TournamentDocsManager.GenerateReportFromFileWithParams(Definitions + "FightsProtocolReportDefinition.xml", _fixture.TournamentId, parameters);

            var pairs = model.Pairs.Sum(r => r.Pairs.Count);
            // More than ten pairs are required so that the protocol has enough blocks to spread
            // over several pages.
            Assert.True(pairs > 10);
            // Each pair produces exactly one "Поединок № " heading.
            Assert.Equal(pairs, Regex.Matches(xaml, "Поединок № ").Count);
            Assert.True(Pages(xaml).Length > 1);
            Assert.Contains("ПРОТОКОЛ ПОЕДИНКОВ. ПЛОЩАДКА A", xaml);
        }

        [Fact]
        public void A_cover_page_a_landscape_page_and_a_closing_footer_are_laid_out()
        {
            // Writes a definition into the working directory: a 794 by 1123 page with 20-unit
            // margins, a visible cover page filled from GetCoverPageModel, a closing footer signed
            // from GetReportSignsModel, and one landscape page with a row for each bracket from
            // GetTournamentBracketsModel.
            File.WriteAllText("LayoutReportDefinition.xml", @"<report width=""794"" height=""1123"" lmargin=""20"" tmargin=""20"" rmargin=""20"" bmargin=""20"">
  <coverpage isvisible=""true""><data methodname=""GetCoverPageModel"" /><template><TextBlock Text=""{TournamentTitle}"" /></template></coverpage>
  <footers><footer2 height=""40""><data methodname=""GetReportSignsModel"" /><template><TextBlock Text=""Судья {Judge1Fio}"" /></template></footer2></footers>
  <pages><page islandscape=""true""><contentitems><item><data methodname=""GetTournamentBracketsModel"" /><row height=""30""><wrapper><TextBlock Text=""{Category}"" /></wrapper></row></item></contentitems></page></pages>
</report>");

            var xaml = TournamentDocsManager.GenerateReportFromFile("LayoutReportDefinition.xml", _fixture.TournamentId, new Dictionary<string, string> { ["structureId"] = Guid.NewGuid().ToString() });
            // Each page is expected to hold exactly one child element, whose attributes and text
            // are examined.
            var pages = Pages(xaml).Select(p => p.Elements().Single()).ToArray();

            // Exactly two pages are expected, the cover and the content, and both keep the width
            // 794 even though the content page is marked landscape.
            Assert.Equal(new[] { "794", "1123" }, pages.Select(p => (string)p.Attribute("Width")));
            var texts = pages.Select(p => p.Descendants().Select(e => (string)e.Attribute("Text")).Where(t => t != null).ToList()).ToArray();
            // Attribute values come back unescaped from the parser, so the title is compared as
            // plain text.
            Assert.Equal(new[] { "КУБОК 'ЮНОСТИ' & ГОРОДА" }, texts[0]);
            // Seven rows start with "Юниоры", the same seven bracket sheets counted in the
            // brackets test.
            Assert.Equal(7, texts[1].Count(t => t.StartsWith("Юниоры")));
            // The closing footer comes last on the last page, with the main judge filled in as
            // Judge1Fio.
            Assert.StartsWith("Судья Петров", texts[1].Last());
        }

        [Fact]
        public void The_winners_report_lists_the_pattern_places_after_the_weight_categories()
        {
            var xaml = TournamentDocsManager.GenerateReportFromFile(Definitions + "WinnersReportDefinition.xml", _fixture.TournamentId, null);

            Pages(xaml);
            // "Юниоры ФК" itself contains "Юниоры", so the assertion requires a weight category's
            // "Юниоры" to occur strictly before the first pattern category name.
            Assert.True(xaml.IndexOf("Юниоры ФК") > xaml.IndexOf("Юниоры"));
            Assert.All(_fixture.PatternAthletes, a => Assert.Contains(a, xaml));
        }

        [Fact]
        public void Every_other_report_builds_a_well_formed_document()
        {
            foreach (var name in new[] { "FinalTeamsProtocol", "CoachesRating", "TeamsResult", "PatternBrackets", "PatternBracketsFirstRing" })
            {
                // The same three parameters are passed to each of the five definitions.
                var xaml = TournamentDocsManager.GenerateReportFromFileWithParams($"{Definitions}{name}ReportDefinition.xml", _fixture.TournamentId, new object[] { 10, 5, 1 });

                Assert.NotEmpty(Pages(xaml));
                Assert.Empty(BracketTemplatesTests.Token.Matches(xaml));
            }
        }
    }
}
