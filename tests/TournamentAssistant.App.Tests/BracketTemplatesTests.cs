/*
 * Checks the bracket templates and report definitions that the output folder holds, with no
 * database. Fields yields twelve cases, four entrant counts times three schemas. The theory draws
 * each case in memory through BracketsHelper, renders it with XamlBracketsVisializer, and requires
 * that no Token match is left and that every page parses as XAML. The fact loads every report
 * definition and requires that each data method it names exists on ReportManager. ReportsTests
 * reuses Token and ParseFragment's escaping checks on whole reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Reporting;
using Xunit;

namespace TournamentAssistant.App.Tests
{
    /// <summary>
    /// The bracket templates (Reporting\brackets\Default) and report definitions
    /// (Assets\Templates\default) as the output folder holds them; no database needed.
    /// </summary>
    public class BracketTemplatesTests
    {
        /// <summary>A "Node#Field" or "#PLACEHOLDER#" token left in the markup.</summary>
        public static readonly Regex Token = new Regex(@"[\w-]+#\w+|#\w+#");

        /// <summary>
        /// A static constructor runs once, before any static member is used or an instance is made,
        /// so Fields, the tests and ReportsTests' use of Token all see the output folder as the
        /// working directory.
        /// </summary>
        static BracketTemplatesTests()
        {
            // The templates are read relative to the working directory, as the program does.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// A page may hold several top-level elements with unprefixed WPF element names, so it is
        /// wrapped in one Root element carrying the presentation namespace. XElement.Parse throws
        /// on malformed markup, such as an unescaped '&amp;' from a sportsman's name, and that
        /// throw is the well-formedness check the callers rely on.
        /// </summary>
        public static XElement ParseFragment(string xaml)
        {
            return XElement.Parse($"<Root xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">{xaml}</Root>");
        }

        /// <summary>
        /// Names hold '&amp;' and teams hold quotes so that escaping is exercised. Teams cycle
        /// through five clubs by i % 5, and sortition numbers run from 1 to count. Only the
        /// BracketsInfo is returned; the category itself is thrown away.
        /// </summary>
        private static BracketsInfo Brackets(int count, ExecutionSchema schema, BracketGenerationType type)
        {
            var category = new TournamentCategory { Id = Guid.NewGuid(), BracketsInfo = new BracketsInfo { ExecutionSchema = schema } };

            for (var i = 0; i < count; i++)
            {
                category.BracketsInfo.SportsmenInfo.Add(new ShortSportsmanInfo { Id = Guid.NewGuid(), SortitionNumber = i + 1, Name = $"Иванов & Сын {i}", Team = $"Клуб \"{i % 5}\"" });
            }

            BracketsHelper.BindInitialBrackets(category, type, schema, false);
            BracketsHelper.SetExecutionOrder(category);

            return category.BracketsInfo;
        }

        /// <summary>
        /// Every case uses standard seeding, so only the count and the schema vary.
        /// </summary>
        public static IEnumerable<object[]> Fields()
        {
            // One field for each template size (8, 16, 32, more than 32) under each schema.
            foreach (var count in new[] { 5, 16, 20, 48 })
            foreach (var schema in new[] { ExecutionSchema.SingleEliminationOneThirdPlace, ExecutionSchema.СonsolationFromFinalists, ExecutionSchema.СonsolationFromSemiFinalists })
                yield return new object[] { count, schema, BracketGenerationType.StandardSeeding };
        }

        [Theory]
        [MemberData(nameof(Fields))]
        public void Populated_brackets_leave_no_token_and_are_well_formed(int count, ExecutionSchema schema, BracketGenerationType type)
        {
            // Once with results, area letters, bout numbers and a consolation tree, once without.
            foreach (var full in new[] { true, false })
            {
                // Brackets are rebuilt on each pass because the full pass sets places and may add
                // consolation brackets to the info.
                var info = Brackets(count, schema, type);

                if (full)
                {
                    info.SportsmenInfo[0].Place = 1;
                    info.SportsmenInfo[1].Place = 2;

                    // The consolation tree is only built when the schema produced an extra round
                    // that has no brackets yet; it is seeded with the ids of the first three
                    // entrants.
                    if (info.ExtraRounds?.Count > 0 && info.ExtraRounds[0].Brackets == null)
                    {
                        info.ExtraRounds[0].Brackets = BracketsHelper.BuildConsolidationBrackets(info.SportsmenInfo.Take(3).Select(s => s.Id).ToArray(), schema, false);
                    }
                }

                // The arguments tied to full switch the extra content on and off together; the
                // others stay the same in both passes.
                var pages = XamlBracketsVisializer.GetPopulatedBrackets(info, full, true, true, 2, full, full, false);

                var consolation = schema != ExecutionSchema.SingleEliminationOneThirdPlace;
                // The conditional binds looser than '+', so the count is 1 up to 8 entrants,
                // otherwise 1 (up to 32) or 2 (above), plus 1 for a consolation schema. For
                // example, 5 entrants give 1 page, 16 with consolation give 2, 48 single
                // elimination give 2, and 48 with consolation give 3.
                Assert.Equal(count <= 8 ? 1 : (count <= 32 ? 1 : 2) + (consolation ? 1 : 0), pages.Count);

                foreach (var page in pages)
                {
                    // With three entrants there is no bout for third place to fill.
                    var left = Token.Matches(page).Cast<Match>().Select(m => m.Value).Where(t => count > 3 || !t.StartsWith("Th0")).Distinct().ToList();

                    // Only the first ten distinct tokens are put into the failure message.
                    Assert.True(left.Count == 0, string.Join(", ", left.Take(10)));
                    ParseFragment(page);
                }

                // The '&' in every name must come out as &amp; in at least one page.
                Assert.Contains("Иванов &amp; Сын 0", string.Concat(pages));
            }
        }

        [Fact]
        public void Every_report_definition_reads_and_names_existing_data_methods()
        {
            // The relative path resolves against the working directory that the static constructor
            // set.
            var files = Directory.GetFiles(Path.Combine("Assets", "Templates", "default"), "*ReportDefinition.xml");

            // The exact count means that adding or removing a definition file requires changing
            // this number.
            Assert.Equal(13, files.Length);

            foreach (var file in files)
            {
                var settings = ReportManager.GetReportSettingsFromFile(file);

                Assert.NotNull(settings);
                Assert.NotEmpty(settings.Pages.SelectMany(p => p.PageItems));

                // Headers that are absent and items with no method name are skipped. Every other
                // name must be a public static method on ReportManager, and the failure message
                // names the file and the method.
                var methods = new[] { settings.Header1, settings.Header2 }.Where(h => h != null).Select(h => h.MethodName)
                    .Concat(settings.Pages.SelectMany(p => p.PageItems).Select(i => i.MethodName));

                foreach (var method in methods.Where(m => m != null))
                {
                    Assert.True(typeof(ReportManager).GetMethod(method, BindingFlags.Public | BindingFlags.Static) != null, $"{file}: {method}");
                }
            }
        }
    }
}
