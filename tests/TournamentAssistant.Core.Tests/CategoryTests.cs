/*
 * Integration tests for the tournament and team services against stored data. They run in the
 * xUnit Database collection, so they never run in parallel with other tests of that collection.
 * Each test takes a tournament prepared by TestTournament at some stage, such as imported,
 * admitted or played. It then drives admission, category moves, sub-group splits, numbering,
 * areas, brackets, results and statistics through TournamentService and TeamService, and reads the
 * stored state back. The helpers look up an active weight category by gender and maximum weight,
 * an active pattern category by name, and a stored sportsman by last name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using Xunit;

namespace TournamentAssistant.Core.Tests
{
    [Collection("Database")]
    public class CategoryTests
    {
        /// <summary>
        /// Joins last names alphabetically, so an expected list of members compares as one string
        /// whatever order the store returns.
        /// </summary>
        private static string Names(IEnumerable<Sportsman> people) => string.Join(" ", people.Select(p => p.LastName).OrderBy(n => n));

        /// <summary>
        /// Returns null when no active category matches, which tests use to show that a category
        /// has dropped out. More than one match throws.
        /// </summary>
        private static TournamentCategory Active(Tournament model, Gender gender, int maxWeight) =>
            TournamentService.GetActiveTournamentCategories(model.Id).SingleOrDefault(c => c.Gender == gender && c.MaxWeight == maxWeight);

        private static PatternCategory ActivePattern(Tournament model, string name) =>
            TournamentService.GetActiveTournamentPatternCategories(model.Id).SingleOrDefault(c => c.Name == name);

        /// <summary>
        /// Single throws unless exactly one stored sportsman has this last name, so the test data
        /// keeps surnames distinct.
        /// </summary>
        private static Sportsman Stored(Tournament model, string lastName) =>
            TournamentService.GetTournamentSportsmen(model.Id).Single(s => s.LastName == lastName);

        [Fact]
        public void Admission_at_the_weigh_in_puts_athletes_into_their_categories()
        {
            Tournament model = TestTournament.Import();
            List<Guid> ids = TestTournament.People(model).Select(p => p.Id).ToList();
            // A second download of the same tournament makes no categories again.
            TestTournament.Import(model);
            Assert.Equal(5, TournamentService.GetTournamentCategories(model.Id).Count());

            // An unknown tournament id makes the batch update report failure, while the real id
            // succeeds.
            Assert.False(TournamentService.BatchUpdateSportsmenConfirmation(Guid.NewGuid(), ids, model.SportSettings, FormatAssessment.Combat));
            Assert.True(TournamentService.BatchUpdateSportsmenConfirmation(model.Id, ids, model.SportSettings, FormatAssessment.Combat));

            // Active categories are sorted by gender descending, then by maximum weight, and each
            // segment lists one category's members. With this data, three boys share the first
            // category and each other category holds one athlete.
            Assert.Equal("Волков Лебедев Смирнов|Попов|Орлова|Зайцева", string.Join("|", TournamentService.GetActiveTournamentCategories(model.Id)
                .OrderByDescending(c => c.Gender).ThenBy(c => c.MaxWeight).Select(c => Names(c.People))));
            // Combat admission puts six athletes on teams. The individual-pattern view is still
            // empty because pattern admission has not been run yet.
            Assert.Equal(6, TeamService.GetTournamentTeams(model.Id, FormatAssessment.Combat).Sum(t => t.SportsmenCount));
            Assert.Empty(TeamService.GetTournamentTeams(model.Id, FormatAssessment.PatternIndividual));

            // Pattern categories are chosen by the technical qualification.
            TournamentService.BatchUpdateSportsmenConfirmation(model.Id, ids, model.SportSettings, FormatAssessment.PatternIndividual);
            Guid boysPatterns = model.PatternCategories.Single(c => c.Name == "Юноши ФК").Id;
            Assert.Equal("Волков Смирнов", Names(TournamentService.GetTournamentSportsmen(model.Id).Where(s => s.TournamentPatternCategoryId == boysPatterns)));
            Assert.Equal(3, TeamService.GetTournamentTeams(model.Id, FormatAssessment.PatternIndividual).Sum(t => t.SportsmenCount));

            // Passing false revokes the admission of the only athlete in the male category with
            // MaxWeight 40000. That category then no longer appears among the active ones.
            TournamentService.BatchUpdateSportsmenConfirmation(model.Id, new List<Guid> { TestTournament.Person(model, "Попов").Id }, model.SportSettings, FormatAssessment.Combat, false);
            Assert.Null(Active(model, Gender.Male, 40000));
        }

        [Fact]
        public void Revoking_admissions_after_the_draw_resets_the_category_and_the_results()
        {
            Tournament model = TestTournament.Played();
            List<Guid> ids = new[] { "Волков", "Смирнов" }.Select(n => TestTournament.Person(model, n).Id).ToList();

            // A pattern admission resets the pattern results only.
            TournamentService.BatchUpdateSportsmenConfirmation(model.Id, ids.Skip(1).ToList(), model.SportSettings, FormatAssessment.PatternIndividual, false);
            // Revoking one boy's pattern admission resets the pattern place of the other member to
            // 0. The combat places 1 and 2 are left untouched.
            Assert.Equal("0 1 2", $"{Stored(model, "Волков").PlaceInPatternCategory} {Stored(model, "Волков").PlaceInCategory} {Stored(model, "Смирнов").PlaceInCategory}");
            Assert.False(ActivePattern(model, "Юноши ФК").Confirmed);

            // Revoking two of the three boys' combat admission leaves one athlete. The category
            // loses its confirmation and its main tree, and all three former members drop to place
            // 0.
            TournamentService.BatchUpdateSportsmenConfirmation(model.Id, ids, model.SportSettings, FormatAssessment.Combat, false);

            TournamentCategory boys35 = Active(model, Gender.Male, 35000);
            Assert.Equal("Лебедев False True", $"{Names(boys35.People)} {boys35.Confirmed} {boys35.BracketsInfo.Main == null}");
            Assert.All(new[] { "Волков", "Смирнов", "Лебедев" }, n => Assert.Equal(0, Stored(model, n).PlaceInCategory));
        }

        [Fact]
        public void Moving_an_athlete_resets_both_categories()
        {
            Tournament model = TestTournament.Played();
            Sportsman lebedev = TestTournament.Person(model, "Лебедев"), volkov = TestTournament.Person(model, "Волков");

            TournamentCategory boys35 = Active(model, Gender.Male, 35000);
            // Fight counts are saved first so the later pattern move can be shown not to reset
            // them.
            boys35.BracketsInfo.SportsmenInfo.ForEach(s => s.Fights = 2);
            Assert.True(TournamentService.SaveTournamentCategory(boys35));
            // Moving a boy into the girls' pattern category unconfirms both pattern categories and
            // flags him as moved.
            TournamentService.SetTournamentPatternCategory(volkov.Id, model.PatternCategories.Single(c => c.Name == "Девушки ФК").Id);
            PatternCategory girls = ActivePattern(model, "Девушки ФК");
            Assert.Equal("Волков Орлова", Names(girls.People));
            Assert.False(girls.Confirmed || ActivePattern(model, "Юноши ФК").Confirmed);
            Assert.True(Stored(model, "Волков").IsMovedToPatternCategory);
            // A pattern move leaves the fight results alone.
            Assert.Equal(2, Stored(model, "Смирнов").Fights);

            TournamentCategory boys40 = Active(model, Gender.Male, 40000);
            // A weight move unconfirms and clears the brackets of both the category he leaves and
            // the category he joins.
            TournamentService.SetTournamentCategory(lebedev.Id, boys40.Id);
            Assert.Equal("Волков Смирнов", Names(Active(model, Gender.Male, 35000).People));
            Assert.Equal("Лебедев Попов", Names(Active(model, Gender.Male, 40000).People));
            Assert.All(new[] { Active(model, Gender.Male, 35000), Active(model, Gender.Male, 40000) }, c => Assert.False(c.Confirmed || c.BracketsInfo.Main != null));
            Assert.True(Stored(model, "Лебедев").IsMovedToCategory);
            // A null target takes him out of the 40000 category and clears the moved flag.
            TournamentService.SetTournamentCategory(lebedev.Id, null);
            Assert.Equal("Попов", Names(Active(model, Gender.Male, 40000).People));
            Assert.False(Stored(model, "Лебедев").IsMovedToCategory);
        }

        [Fact]
        public void Withdrawing_an_athlete_from_patterns_in_the_form_resets_the_pattern_category()
        {
            Tournament model = TestTournament.Played();
            Sportsman volkov = Stored(model, "Волков");
            // Switching off the individual-pattern assessment on the athlete's form and saving
            // through AddUpdateSportsman unconfirms the pattern category and resets the remaining
            // member's pattern place to 0.
            volkov.TournamentFormatAssessments.Single(a => a.FormatAssessment == FormatAssessment.PatternIndividual).IsActive = false;

            TournamentService.AddUpdateSportsman(volkov);

            Assert.Equal("False 0", $"{ActivePattern(model, "Юноши ФК").Confirmed} {Stored(model, "Смирнов").PlaceInPatternCategory}");
        }

        [Fact]
        public void A_category_is_split_into_sub_groups_and_joined_again()
        {
            Tournament model = TestTournament.Admitted();
            // Categories are read through GetCategoriesWithSubGroups. Before the split, this
            // category holds its three admitted boys directly.
            TournamentCategory boys35 = TournamentService.GetCategoriesWithSubGroups(model.Id).Single(c => c.Gender == Gender.Male && c.MaxWeight == 35000);
            Assert.Equal(3, boys35.People.Count);

            // The first two people go to group А and the third to group Б. The parent's own People
            // list is emptied before saving, so each athlete is listed once, in a sub-group.
            boys35.SubCategories = new List<TournamentCategory> { SubGroup(boys35, 1, "А", boys35.People.Take(2)), SubGroup(boys35, 2, "Б", boys35.People.Skip(2)) };
            boys35.People.Clear();
            Assert.True(TournamentService.SaveCategoriesWithSubgroups(new[] { boys35 }));

            TournamentCategory split = TournamentService.GetCategoriesWithSubGroups(model.Id).Single(c => c.Id == boys35.Id);
            Assert.Empty(split.People);
            // Groups are ordered by number, and each shows its letter followed by its head count.
            Assert.Equal("А2 Б1", string.Join(" ", split.SubCategories.OrderBy(g => g.GroupNumber).Select(g => g.GroupLetter + g.People.Count)));

            // Saving the category with an empty SubCategories list joins the groups again, and all
            // three athletes return to the parent.
            split.SubCategories.Clear();
            Assert.True(TournamentService.SaveCategoriesWithSubgroups(new[] { split }));
            TournamentCategory joined = TournamentService.GetCategoriesWithSubGroups(model.Id).Single(c => c.Id == boys35.Id);
            Assert.Empty(joined.SubCategories);
            Assert.Equal("Волков Лебедев Смирнов", Names(joined.People));
        }

        /// <summary>
        /// Copies the parent's tournament, name, gender, age and weight limits and schema into a
        /// new category linked through ParentCategoryId. The new category has its own id, group
        /// number, letter and people.
        /// </summary>
        private static TournamentCategory SubGroup(TournamentCategory parent, int number, string letter, IEnumerable<Sportsman> people) => new TournamentCategory
        {
            Id = Guid.NewGuid(), TournamentId = parent.TournamentId, ParentCategoryId = parent.Id, Name = parent.Name, Gender = parent.Gender,
            MinAge = parent.MinAge, MaxAge = parent.MaxAge, AgeCategory = parent.AgeCategory, MinWeight = parent.MinWeight, MaxWeight = parent.MaxWeight,
            GroupNumber = number, GroupLetter = letter, BracketsInfo = new BracketsInfo { ExecutionSchema = parent.BracketsInfo.ExecutionSchema }, People = people.ToList()
        };

        [Fact]
        public void Continuous_numbers_and_areas_are_stored()
        {
            Tournament model = TestTournament.Admitted();
            // Numbers start at 101 and rise by one in the order TestTournament.People returns the
            // athletes.
            Dictionary<Guid, int> numbers = TestTournament.People(model).Select((p, i) => new { p.Id, Number = 101 + i }).ToDictionary(p => p.Id, p => p.Number);

            // The setter returns the very dictionary it was given.
            Assert.Same(numbers, TournamentService.SetContiniousAthleteNumbers(numbers));
            Assert.All(TournamentService.GetTournamentSportsmen(model.Id), s => Assert.Equal(numbers[s.Id], s.ContiniousNumber));

            TournamentCategory boys35 = Active(model, Gender.Male, 35000);
            // In the admitted state the categories report area 0. After one moves to area 2, the
            // other three stay at 0.
            TournamentService.UpdateCategoryArea(boys35.Id, 2);
            Assert.Equal(boys35.Id, TournamentService.GetTournamentCategoriesForArea(model.Id, 2).Single().Id);
            Assert.Equal(3, TournamentService.GetTournamentCategoriesForArea(model.Id, 0).Count());
        }

        [Fact]
        public void Brackets_and_results_of_weight_and_pattern_categories_are_saved()
        {
            Tournament model = TestTournament.Played();

            TournamentCategory boys35 = Active(model, Gender.Male, 35000);
            // A played category is confirmed, sits on area 1 and keeps the schema it was drawn
            // with.
            Assert.Equal("True 1 SingleEliminationOneThirdPlace", $"{boys35.Confirmed} {boys35.Area} {boys35.BracketsInfo.ExecutionSchema}");
            Assert.Equal(boys35.BracketsInfo.SportsmenInfo.Select(s => s.Id).OrderBy(i => i), Leaves(boys35.BracketsInfo.Main).OrderBy(i => i));
            // Each athlete's alphanumeric place label matches the numeric place in this data.
            Assert.Equal("Волков1 Смирнов2 Лебедев3", string.Join(" ", boys35.People.OrderBy(p => p.PlaceInCategory).Select(p => p.LastName + p.PlaceAlfaNumeric)));
            Assert.Equal(1, Stored(model, "Попов").PlaceInCategory);
            Assert.Equal(4, TournamentService.GetTournamentCategoriesForArea(model.Id, 1).Count());

            PatternCategory boysPatterns = ActivePattern(model, "Юноши ФК");
            Assert.True(boysPatterns.Confirmed && boysPatterns.BracketsInfo.Main != null);
            Assert.Equal("Смирнов1 Волков2", string.Join(" ", boysPatterns.People.OrderBy(p => p.PlaceInPatternCategory).Select(p => p.LastName + p.PatternPlaceAlfaNumeric)));

            // Only the root's order is changed and saved, and reading the category back returns
            // the new value.
            boys35.BracketsInfo.Main.Order = 42;
            TournamentService.SaveCategoryBracketsOrders(new List<TournamentCategory> { boys35 });
            Assert.Equal(42, Active(model, Gender.Male, 35000).BracketsInfo.Main.Order);
        }

        [Fact]
        public void Categories_read_without_their_people_keep_the_brackets_and_one_empty_round()
        {
            // An entity converted without its people still gets BracketsInfo with the stored
            // schema. A pattern category gets a table of exactly one round with an empty athlete
            // list.
            Assert.Equal(ExecutionSchema.RoundRobin, TournamentCategoryConverter.ToExtendedClient(new TournamentCategoryEntity { ExecutionSchema = ExecutionSchema.RoundRobin }).BracketsInfo.ExecutionSchema);
            Assert.Empty(TournamentPatternCategoryConverter.ToExtendedClient(new TournamentPatternCategoryEntity()).TableFormatInfo.Rounds.Single().Athletes);
        }

        /// <summary>
        /// Returns the leaf ids of a tree from left to right. A node counts as a leaf only when it
        /// has neither child.
        /// </summary>
        private static IEnumerable<Guid> Leaves(TournamentPair node) =>
            node == null ? Enumerable.Empty<Guid>() : node.Left == null && node.Right == null ? new[] { node.PersonId } : Leaves(node.Left).Concat(Leaves(node.Right));

        [Fact]
        public void Statistics_count_people_categories_and_medals()
        {
            Tournament model = TestTournament.Admitted();
            // One boy's combat admission is revoked before the statistics are read, and the
            // expected counts below reflect that.
            TournamentService.BatchUpdateSportsmenConfirmation(model.Id, new List<Guid> { TestTournament.Person(model, "Попов").Id }, model.SportSettings, FormatAssessment.Combat, false);

            TournamentStatistics s = TournamentService.GetTournamentStatistics(model.Id);

            // Registered 4 + 2, admitted 3 + 2 in 1 + 2 categories; medals 3, 1 and 1 (one bronze for three people).
            Assert.Equal("Кубок города 4 2 3 2 1 2 3 1 1", $"{s.TournamentName} {s.MaleRegistered} {s.FemaleRegistered} {s.MaleApproved} {s.FemaleApproved} " +
                $"{s.MaleCategories} {s.FemaleCategories} {s.GoldCount} {s.SilverCount} {s.BronzeCount}");
        }
    }
}
