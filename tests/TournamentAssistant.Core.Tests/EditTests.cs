/*
 * Runs the create, update, move and delete operations of TournamentService, plus the team filter
 * of TeamService, against the shared test database. Each test starts from its own tournament from
 * TestTournament, so every assertion is scoped by that tournament's id and is unaffected by data
 * left behind by other tests. An edit is saved through an AddUpdate or Update method, and most
 * checks then re-read the data through a Get method, so they test what was stored rather than the
 * object in memory. Deletes are checked by their true result and by the record being missing when
 * read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.TmpModels;
using TournamentAssistant.Core.Services;
using Xunit;

namespace TournamentAssistant.Core.Tests
{
    /// <summary>
    /// The fixture empties the database once for the whole run, not once per test. xUnit runs the
    /// tests of one collection one after another, and their data stays in the database.
    /// </summary>
    [Collection("Database")]
    public class EditTests
    {
        /// <summary>
        /// Reloads the tournament each time, so it sees the stored titles and not the model's copy.
        /// Single throws unless exactly one title has the short name.
        /// </summary>
        private static JudgeTitle Title(Tournament model, string shortName) =>
            TournamentService.GetTournamentWithStaff(model.Id).JudgeTitles.Single(t => t.ShortName == shortName);

        /// <summary>
        /// Puts each short name and its Order together with no separator, so one string shows both
        /// which titles exist and in what order. For example, "ГС-2" is order -2 and "Х3" is order
        /// 3.
        /// </summary>
        private static string Titles(Guid id) =>
            string.Join(" ", TournamentService.GetTournamentWithStaff(id).JudgeTitles.Select(t => $"{t.ShortName}{t.Order}"));

        [Fact]
        public void Teams_members_and_sportsmen_are_added_updated_and_deleted()
        {
            Tournament model = TestTournament.Import();

            // The same method is used first to create the team and then to update it. The team it
            // returns carries the id that the later calls use.
            Team team = TournamentService.AddUpdateTournamentTeam(new Team { TournamentId = model.Id, Name = "СК Барс", ShortName = "Барс", City = "Тула" });
            team.City = "Орел";
            Assert.Equal("Орел", TournamentService.AddUpdateTournamentTeam(team).City);

            // The collection initializer adds to the Statuses collection that the object already
            // has; it does not assign a new one, so it depends on the constructor creating that
            // collection.
            TeamRepresentitive coach = TournamentService.AddUpdateTeamMember(new TeamRepresentitive { TeamId = team.Id, FirstName = "Борис", LastName = "Барсов", Statuses = { MemberStatus.Coach } });
            coach.Statuses.Add(MemberStatus.Doctor);
            TournamentService.AddUpdateTeamMember(coach);
            // The statuses are sorted by enum value before they are joined, so the comparison does
            // not depend on the order they were stored in.
            Assert.Equal("Coach Doctor", string.Join(" ", TournamentService.GetTeamRepresentitive(coach.Id).Statuses.OrderBy(s => s)));

            Sportsman sportsman = TestTournament.Athlete("Павел", "Барсов", Gender.Male, new DateTime(2012, 1, 1), 36000);
            // The id that Athlete gives is cleared before the first save. The sportsman returned
            // by AddUpdateSportsman then replaces the local one, so later calls use the id it was
            // stored under.
            sportsman.Id = Guid.Empty;
            sportsman.CoachId = coach.Id;
            sportsman = TournamentService.AddUpdateSportsman(sportsman);
            // Weights are in grams, so 40000 is the boys' 40 kg category. Single also checks that
            // the name and weight pick out only one category.
            TournamentCategory boys40 = TournamentService.GetTournamentCategories(model.Id).Single(c => c.Name == "Юноши" && c.MaxWeight == 40000);
            // 39000 g is below the 40000 g top of the chosen category, so the new weight and the
            // new category agree.
            sportsman.CurrentWeight = 39000;
            sportsman.TournamentCategoryId = boys40.Id;
            TournamentService.AddUpdateSportsman(sportsman);
            // Reads back through team, member and sportsman. The two Single calls require the team
            // to hold exactly one member, who has exactly one sportsman.
            Sportsman stored = TournamentService.GetTeam(team.Id).TeamMembers.Single().Sportsmen.Single();
            // One string checks three things: the new weight, the new category, and that exactly
            // one format assessment, Combat, is stored with the sportsman.
            Assert.Equal($"39000 {boys40.Id} Combat", $"{stored.CurrentWeight} {stored.TournamentCategoryId} {stored.TournamentFormatAssessments.Single().FormatAssessment}");

            // The order is sportsman, then coach, then team. Each delete must return true, and the
            // record it removed must be gone when read again.
            Assert.True(TournamentService.DeleteSportsman(sportsman.Id));
            Assert.DoesNotContain(TournamentService.GetTournamentSportsmen(model.Id), s => s.Id == sportsman.Id);
            Assert.True(TournamentService.DeleteTeamMember(coach.Id));
            Assert.Null(TournamentService.GetTeamRepresentitive(coach.Id));
            Assert.True(TournamentService.DeleteTournamentTeam(team.Id));
            Assert.Null(TournamentService.GetTeam(team.Id));
            // A team goes with its coaches and sportsmen.
            Assert.True(TournamentService.DeleteTournamentTeam(model.Teams[0].Id));
            // The sorted surnames are only those of the other imported team. The deleted team's
            // sportsmen are no longer in the tournament's list.
            Assert.Equal(new[] { "Волков", "Зайцева", "Лебедев" }, TournamentService.GetTournamentSportsmen(model.Id).Select(s => s.LastName).OrderBy(n => n));
        }

        [Fact]
        public void Jury_members_are_added_updated_and_deleted_with_their_titles()
        {
            Tournament model = TestTournament.Import();
            // Both titles come from the stored tournament, so their ids match what AddUpdateJury
            // links the staff member to.
            JudgeTitle referee = Title(model, "Р"), side = Title(model, "БС");

            // The tournament id is passed separately from the staff object, and the roles are
            // given as title objects.
            TournamentStaff judge = TournamentService.AddUpdateJury(new TournamentStaff { FirstName = "Семен", LastName = "Семенов", City = "Тула", IsOnWeighing = true, Roles = new[] { referee } }, model.Id);
            Assert.Equal(new[] { "Р" }, judge.Roles.Select(r => r.ShortName));
            judge.Roles = new[] { side, referee };
            judge.City = "Орел";
            // The roles are given as side judge then referee but come back as Р then БС. This is
            // the order of the titles (Р1, БС2), not the order they were given in.
            Assert.Equal(new[] { "Р", "БС" }, TournamentService.AddUpdateJury(judge, model.Id).Roles.Select(r => r.ShortName));
            TournamentStaff stored = TournamentService.GetTournamentWithStaff(model.Id).Staff.Single(s => s.Id == judge.Id);
            // IsOnWeighing was not touched by the update, so it must keep its earlier value while
            // City changes.
            Assert.Equal("Орел True", $"{stored.City} {stored.IsOnWeighing}");

            Assert.True(TournamentService.DeleteJury(judge.Id));
            // Only the two staff members that came with the imported tournament remain.
            Assert.Equal(2, TournamentService.GetTournamentWithStaff(model.Id).Staff.Count);
        }

        [Fact]
        public void Judge_titles_are_added_moved_and_deleted_also_from_the_roles_of_the_staff()
        {
            Tournament model = TestTournament.Import();

            // No Order is given. The title returned is updated below through the same method.
            JudgeTitle timer = TournamentService.AddUpdateJudgeTitle(new JudgeTitle { TournamentId = model.Id, Name = "Секундометрист", ShortName = "С" });
            timer.ShortName = "Х";
            timer.Code = GroundJuryStatus.SideJudge;
            timer.Required = true;
            TournamentService.AddUpdateJudgeTitle(timer);
            // The new title gets order 3, one past БС2, so it goes after the five imported titles.
            Assert.Equal("ГС-2 ГСек-1 АЖ0 Р1 БС2 Х3", Titles(model.Id));
            Assert.True(Title(model, "Х").Required && Title(model, "Х").Code == GroundJuryStatus.SideJudge);
            // Moving up swaps orders with the title above: Х becomes 2 and БС becomes 3. Moving
            // down puts them back.
            Assert.True(TournamentService.MoveJudgeTitleUp(timer));
            Assert.Equal("ГС-2 ГСек-1 АЖ0 Р1 Х2 БС3", Titles(model.Id));
            Assert.True(TournamentService.MoveJudgeTitleDown(timer));
            Assert.Equal("ГС-2 ГСек-1 АЖ0 Р1 БС2 Х3", Titles(model.Id));
            // The last title stays where it is.
            Assert.True(TournamentService.MoveJudgeTitleDown(timer));
            // Moving the last title down still returns true, and no order changes.
            Assert.Equal("ГС-2 ГСек-1 АЖ0 Р1 БС2 Х3", Titles(model.Id));

            JudgeTitle referee = Title(model, "Р");
            // One staff member has the title together with another role. The other has only this
            // title, so deleting it leaves that second member with no roles at all.
            TournamentStaff judge = TournamentService.AddUpdateJury(new TournamentStaff { FirstName = "Семен", LastName = "Семенов", Roles = new[] { referee, timer } }, model.Id);
            TournamentStaff timekeeper = TournamentService.AddUpdateJury(new TournamentStaff { FirstName = "Олег", LastName = "Олегов", Roles = new[] { timer } }, model.Id);
            Assert.True(TournamentService.DeleteJudgeTitle(timer.Id));
            Assert.Equal("ГС-2 ГСек-1 АЖ0 Р1 БС2", Titles(model.Id));
            // A new context reads the raw Roles column, which stores role ids as text, so the
            // deleted title's id can be seen to be removed from that text.
            using (var context = new TournamentContext())
            {
                // With one role left, the stored text is exactly that title's id.
                Assert.Equal(referee.Id.ToString(), context.TournamentStaff.Find(judge.Id).Roles);
                Assert.Equal(string.Empty, context.TournamentStaff.Find(timekeeper.Id).Roles);
            }
        }

        [Fact]
        public void Age_structures_are_added_updated_and_deleted_and_filter_the_teams()
        {
            Tournament model = TestTournament.Import();

            // The age range 10 to 11 decides which sportsmen the structure filter below takes in.
            TournamentStructure juniors = TournamentService.AddUpdateTournamentStructure(new TournamentStructure { TournamentId = model.Id, Name = "Младшие", MinAge = 10, MaxAge = 11 });
            juniors.Name = "Младшие юноши";
            juniors.ExtraInfo = "10-11 лет";
            TournamentService.AddUpdateTournamentStructure(juniors);
            // Both the new name and the new extra text must be stored by the second call.
            Assert.Equal("Младшие юноши 10-11 лет", $"{TournamentService.GetTournamentStructure(juniors.Id).Name} {TournamentService.GetTournamentStructure(juniors.Id).ExtraInfo}");
            // The tournament has no other structures, so the one read back must be this one.
            Assert.Equal(juniors.Id, TournamentService.GetTournamentWithStructures(model.Id).TournamentStructures.Single().Id);
            // Only Попов and Орлова are 10 or 11 on the first day.
            Team team = TeamService.GetTournamentTeams(model.Id, juniors.Id).Single();
            // Passing the structure id to GetTournamentTeams leaves only one team, with one member
            // and just the two sportsmen in the age range.
            Assert.Equal(new[] { "Орлова", "Попов" }, team.TeamMembers.Single().Sportsmen.Select(s => s.LastName).OrderBy(n => n));

            Assert.True(TournamentService.DeleteTournamentStructure(juniors.Id));
            Assert.Null(TournamentService.GetTournamentStructure(juniors.Id));
        }

        [Fact]
        public void Termination_reasons_are_added_updated_and_deleted()
        {
            Tournament model = TestTournament.Import();

            TerminationReason refusal = TournamentService.AddUpdateTerminationReason(new TerminationReason { TournamentId = model.Id, Name = "Отказ", ShortName = "ОТК", Code = "RET" });
            // The two imported reasons come first, so the new reason is given Order 3.
            Assert.Equal(3, refusal.Order);
            refusal.Code = "WDR";
            refusal.Score = 7;
            TournamentService.AddUpdateTerminationReason(refusal);
            // Code and Score are joined, so the updated reason appears as WDR7, last and after the
            // imported ones.
            Assert.Equal(new[] { "KO", "DSQ", "WDR7" }, TournamentService.GetTournamentWithExtraInfo(model.Id).TerminationReasons.Select(r => r.Code + r.Score));

            Assert.True(TournamentService.DeleteTerminationReason(refusal.Id));
            Assert.Equal(new[] { "KO", "DSQ" }, TournamentService.GetTournamentWithExtraInfo(model.Id).TerminationReasons.Select(r => r.Code));
        }

        [Fact]
        public void Settings_formats_signatures_state_and_pattern_settings_are_stored()
        {
            Tournament model = TestTournament.Import();

            // The tournament returned here carries the settings, and it is changed and passed back
            // to each Update method.
            Tournament settings = TournamentService.GetTournamentSettings(model.Id);
            settings.YearBasedAge = true;
            settings.UseCompositePlace = true;
            settings.BracketGenerationType = BracketGenerationType.CloseSeeding;
            Assert.True(TournamentService.UpdateTournamentSettings(settings));
            // Only two of these flags are read back at the end: pattern off and special technique
            // on.
            Assert.True(TournamentService.UpdateSelectedFormats(model.Id, true, false, false, true));
            settings.Stamp = "BBBB";
            settings.SignaturesAndStampsAreAvailable = true;
            Assert.True(TournamentService.UpdateSignaturesAndStapm(settings));
            // The state update returns nothing to assert on, so the stored State is checked at the
            // end instead.
            TournamentService.UpdateTournamentState(settings, 2);
            var patternSettings = new PatternSettings { TournamentId = model.Id, UseBracketsExecutionType = false, JudgeCount = 3 };
            Assert.True(TournamentService.AddUpdateTournamentPatternSettings(patternSettings));
            patternSettings.UseExtraRound = true;
            // The second call on the same object must update and not add a record. The final check
            // expects this object's id and the UseExtraRound change on the stored settings.
            Assert.True(TournamentService.AddUpdateTournamentPatternSettings(patternSettings));

            Tournament t = TournamentService.GetTournamentWithPatternSettings(model.Id);
            Assert.Equal("True True CloseSeeding False True BBBB True 2",
                $"{t.YearBasedAge} {t.UseCompositePlace} {t.BracketGenerationType} {t.IsPatternFormatSelected} {t.IsSpecialTechniqueFormatSelected} {t.Stamp} {t.SignaturesAndStampsAreAvailable} {t.State}");
            Assert.Equal($"{patternSettings.Id} 3 True False", $"{t.PatternSettings.Id} {t.PatternSettings.JudgeCount} {t.PatternSettings.UseExtraRound} {t.PatternSettings.UseBracketsExecutionType}");
        }

        [Fact]
        public void Deactivating_a_format_clears_its_results_in_that_tournament_only()
        {
            // A second tournament is created only to show that deactivating a format in one
            // tournament leaves it untouched.
            Tournament other = TestTournament.Admitted();
            Tournament model = TestTournament.Played();

            // Deactivating Combat removes the active categories, sets every place to 0 and clears
            // every confirmation, but the pattern categories stay active.
            Assert.True(TournamentService.DeactivateTournamentFormat(model.Id, FormatAssessment.Combat));

            Assert.Empty(TournamentService.GetActiveTournamentCategories(model.Id));
            Assert.All(TournamentService.GetTournamentSportsmen(model.Id), s => Assert.Equal(0, s.PlaceInCategory));
            Assert.All(TournamentService.GetTournamentCategories(model.Id), c => Assert.False(c.Confirmed));
            Assert.Equal(2, TournamentService.GetActiveTournamentPatternCategories(model.Id).Count());
            // The other tournament still has all four of its active categories.
            Assert.Equal(4, TournamentService.GetActiveTournamentCategories(other.Id).Count());
            Assert.True(TournamentService.DeactivateTournamentFormat(model.Id, FormatAssessment.PatternIndividual));
            Assert.Empty(TournamentService.GetActiveTournamentPatternCategories(model.Id));
        }

        [Fact]
        public void A_deleted_team_is_restored_with_its_coach_and_sportsmen()
        {
            Tournament model = TestTournament.Import();
            Sportsman popov = TestTournament.Person(model, "Попов");
            // The ids are chosen by the test. This lets the coach name its team, and the sportsman
            // name its coach, before either is read back.
            Guid teamId = Guid.NewGuid(), coachId = Guid.NewGuid();

            // The order is needed: the team first, then the coach that points to it through
            // NewTeamId, then the sportsman moved to that coach through NewCoachId.
            TournamentService.AddTeams(new List<TeamTmp> { new TeamTmp { Id = teamId, TournamentId = model.Id, Name = "СК Барс", ShortName = "Барс", City = "Тула" } }, model.Id);
            TournamentService.AddCoaches(new List<TeamRepresentitiveTmp> { new TeamRepresentitiveTmp { Id = coachId, NewTeamId = teamId, FirstName = "Борис", LastName = "Барсов" } });
            TournamentService.ReAssignSportsmen(new List<SportsmanTmp> { new SportsmanTmp { Id = popov.Id, NewCoachId = coachId } });

            TeamRepresentitive coach = TeamService.GetTournamentTeams(model.Id).Single(t => t.Id == teamId).TeamMembers.Single();
            // No status was given in the coach's record, yet it is read back with the single
            // status Coach, and the moved sportsman is under it.
            Assert.Equal($"{coachId} Coach Попов", $"{coach.Id} {coach.Statuses.Single()} {coach.Sportsmen.Single().LastName}");
        }
    }
}
