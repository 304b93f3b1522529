/*
 * Moves a sportsman between combat or pattern categories and loads a tournament's categories for
 * display. Each Set method opens its own TournamentContext and looks up the sportsman. When the
 * category id changes, it resets both the old and the new category and re-derives their execution
 * schema from the tournament type. It then writes the new id and saves once. The Get methods load
 * categories with their people and format assessments, and most of them drop people lacking an
 * active, confirmed assessment. They finish the conversion through helpers while the context is
 * still open.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Services
{
    public partial class TournamentService
    {
        /// <summary>
        /// Does nothing if the sportsman is not found. A null categoryId takes the sportsman out of
        /// any combat category. The category reset runs only when the id actually changes.
        /// </summary>
        public static void SetTournamentCategory(Guid sportsmanId, Guid? categoryId)
        {
            using (var context = new TournamentContext())
            {
                var sportsman = context.Sportsmen
                    .FirstOrDefault(c => c.Id == sportsmanId);
                if (sportsman != null)
                {
                    context.Sportsmen.Attach(sportsman);
                    var oldCategoryId = sportsman.TournamentCategoryId;
                    // Null versus a value counts as a change. Passing the current id skips the
                    // reset but still saves the flags below.
                    if (oldCategoryId != categoryId)
                    {
                        var schemas = Enum.GetValues(typeof(ExecutionSchema)).Cast<ExecutionSchema>();

                        // Loads at most two categories. A null id in the array matches no row, so
                        // a sportsman with no previous category only resets the target one. The
                        // moving sportsman is still in the old category's People here, so their
                        // own counters are zeroed through it.
                        var categories = context.TournamentCategories.Include(c => c.People)
                            .Where(c => new[] { oldCategoryId, categoryId }.Contains(c.Id)).ToList();
                        foreach (var cat in categories)
                        {
                            context.TournamentCategories.Attach(cat);

                            // Membership changed, so the stored confirmation and brackets no
                            // longer match the people and are cleared.
                            cat.Confirmed = false;
                            cat.Main = null;
                            cat.RoundRobin = null;
                            cat.ExtraRounds = null;

                            foreach (var person in cat.People)
                            {
                                person.SortitionNumber = 0;
                                person.Fights = 0;
                                person.Wins = 0;
                            }

                            // Runs one tournament query per category, so up to two per call.
                            var tournament = context.Tournaments.SingleOrDefault(t =>
                                t.Id == cat.TournamentId);
                            if (tournament != null)
                            {
                                // Matches on the underlying byte value. For example, a tournament
                                // type of 2 picks the schema whose value is 2. If none matches,
                                // FirstOrDefault yields the enum default, which is value 0.
                                cat.ExecutionSchema = schemas.FirstOrDefault(s => (byte)s == (byte)tournament.TournamentType);
                            }
                        }
                    }

                    // This amounts to assigning categoryId directly. IsMovedToCategory becomes
                    // true whenever any id is passed, even an unchanged one.
                    sportsman.TournamentCategoryId = categoryId.HasValue ? categoryId.Value : (Guid?)null;
                    sportsman.IsMovedToCategory = categoryId.HasValue;
                    // A single save writes the category resets and the sportsman change together.
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Mirrors SetTournamentCategory for pattern categories. It has no RoundRobin to clear and
        /// resets PatternFights and PatternWins instead.
        /// </summary>
        public static void SetTournamentPatternCategory(Guid sportsmanId, Guid? categoryId)
        {
            using (var context = new TournamentContext())
            {
                var sportsman = context.Sportsmen
                    .FirstOrDefault(c => c.Id == sportsmanId);
                if (sportsman != null)
                {
                    context.Sportsmen.Attach(sportsman);
                    var oldCategoryId = sportsman.TournamentPatternCategoryId;
                    if (oldCategoryId != categoryId)
                    {
                        var schemas = Enum.GetValues(typeof(ExecutionSchema)).Cast<ExecutionSchema>();

                        var categories = context.TournamentPatternCategories.Include(c => c.People)
                            .Where(c => new[] { oldCategoryId, categoryId }.Contains(c.Id)).ToList();
                        foreach (var cat in categories)
                        {
                            context.TournamentPatternCategories.Attach(cat);

                            cat.Confirmed = false;
                            cat.Main = null;
                            cat.ExtraRounds = null;

                            foreach (var person in cat.People)
                            {
                                person.SortitionNumber = 0;
                                person.PatternFights = 0;
                                person.PatternWins = 0;
                            }

                            var tournament = context.Tournaments.SingleOrDefault(t =>
                                t.Id == cat.TournamentId);
                            if (tournament != null)
                            {
                                cat.ExecutionSchema = schemas.FirstOrDefault(s => (byte)s == (byte)tournament.TournamentType);
                            }
                        }
                    }

                    sportsman.TournamentPatternCategoryId = categoryId.HasValue ? categoryId.Value : (Guid?)null;
                    sportsman.IsMovedToPatternCategory = categoryId.HasValue;
                    context.SaveChanges();
                }
            }
        }

        public static IEnumerable<TournamentCategory> GetActiveTournamentCategories(Guid id)
        {
            var format = FormatAssessment.Combat;

            using (var context = new TournamentContext())
            {
                // The People.Count check runs in the database before assessment filtering.
                // Categories emptied by the filter are removed afterwards.
                var allCategories = context.TournamentCategories
                    .Include(c => c.People.Select(s => s.Coach))
                    .Include(c => c.People.Select(s => s.TournamentFormatAssessments))
                    .Where(c => c.TournamentId == id && c.People.Count > 0)
                    .ToArray();

                foreach (var cat in allCategories)
                {
                    var filteredPeople =
                        cat.People.Where(p => p.TournamentFormatAssessments.Any(a => a.FormatAssessment == format && a.IsActive && a.Confirmed)).ToList();
                    // Replaces the loaded collection in memory only; nothing here calls
                    // SaveChanges.
                    cat.People = filteredPeople;
                }

                var filteredCategories = allCategories.Where(c => c.People.Any()).ToArray();

                // Called inside the using block because the helper receives the live context.
                return GetActiveCategories(id, context, filteredCategories);
            }
        }

        public static IEnumerable<PatternCategory> GetActiveTournamentPatternCategories(Guid id)
        {
            var format = FormatAssessment.PatternIndividual;

            using (var context = new TournamentContext())
            {
                // The loop below reads PatternSettings.First(). When any category is found, the
                // tournament must therefore exist and have at least one settings row, or an
                // exception is thrown.
                var tournament = context.Tournaments.Include(t => t.PatternSettings)
                    .SingleOrDefault(t => t.Id == id);

                var allCategories = context.TournamentPatternCategories
                    .Include(c => c.People.Select(s => s.Coach))
                    .Include(c => c.People.Select(s => s.TournamentFormatAssessments))
                    .Where(c => c.TournamentId == id && c.People.Count > 0)
                    .ToArray();

                foreach (var cat in allCategories)
                {
                    var filteredPeople =
                        cat.People.Where(p => p.TournamentFormatAssessments.Any(a => a.FormatAssessment == format && a.IsActive && a.Confirmed)).ToList();
                    cat.People = filteredPeople;
                    // Every category gets the same flag, taken from the tournament's first pattern
                    // settings entry.
                    cat.IsBracketsExecutionType = tournament.PatternSettings.First().UseBracketsExecutionType;
                }

                var filteredCategories = allCategories.Where(c => c.People.Any()).ToArray();

                return GetActivePatternCategories(id, context, filteredCategories);
            }
        }

        /// <summary>
        /// Unlike the other loaders, this one does not filter people by format assessment. It only
        /// restricts categories to the given area and to those with people.
        /// </summary>
        public static IEnumerable<TournamentCategory> GetTournamentCategoriesForArea(Guid id, int area)
        {
            using (var context = new TournamentContext())
            {
                var allCategories = context.TournamentCategories
                    .Include(c => c.People.Select(s => s.Coach))
                    .Include(c => c.People.Select(s => s.TournamentFormatAssessments))
                    .Where(c => c.TournamentId == id && c.People.Count > 0 && c.Area == area)
                    .ToArray();

                return GetActiveCategories(id, context, allCategories);
            }
        }

        public static IEnumerable<TournamentCategory> GetCategoriesWithSubGroups(Guid id)
        {
            using (var context = new TournamentContext())
            {
                // Loads subcategories with their people so the final filter can keep a parent
                // whose own list ends up empty.
                var allCategories = context.TournamentCategories
                    .Include(c => c.SubCategories.Select(s => s.People))
                    .Include(c => c.People.Select(s => s.TournamentFormatAssessments))
                    .Where(c => c.TournamentId == id)
                    .ToArray();

                foreach (var category in allCategories)
                {
                    // Collected into a list first, so removing people below does not alter the
                    // collection being enumerated.
                    var wrongActiveFormatAssessmentPeople = category.People.Where(p => p.TournamentFormatAssessments.FirstOrDefault(f => f.FormatAssessment == FormatAssessment.Combat && f.IsActive && f.Confirmed) == null)
                        .ToList();

                    foreach (var person in wrongActiveFormatAssessmentPeople)
                    {
                        // Looks the person up again by Id in the same collection before removing
                        // them.
                        var pers = category.People.FirstOrDefault(s => s.Id == person.Id);
                        if (pers != null)
                        {
                            category.People.Remove(pers);
                        }
                    }
                }

                // Keeps only top-level categories that have people of their own or a subcategory
                // with people. For example, a parent left with 0 people but holding a subcategory
                // of 2 is still returned, while the subcategory itself is excluded because
                // ParentCategoryId is set.
                return Array.ConvertAll(allCategories
                    .Where(c => !c.ParentCategoryId.HasValue && (c.SubCategories.Any(s => s.People.Count > 0) || c.People.Count > 0)).ToArray(), TournamentCategoryConverter.ToClient);
            }
        }
    }
}
