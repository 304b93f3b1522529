/*
 * Checks ImportService's full import, repeated update, team import and conversion paths against
 * the shared database. Build gives a tournament in memory, and TestTournament.Import gives one
 * already stored; the results are then read back through TournamentService and TeamService. The
 * update test applies the same model twice, so a second update must change nothing. The
 * failed-update test checks that an error leaves the earlier stored values in place.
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
    public class ImportTests
    {
        /// <summary>
        /// Lists the min-max weight bounds of every category with the given name, sorted by top
        /// weight. For example, "0-35000 35000-40000 40000-1000000" is three categories whose open
        /// top is stored as 1000000.
        /// </summary>
        private static string Bounds(Tournament t, string name) =>
            string.Join(" ", t.TournamentCategorys.Where(c => c.Name == name).OrderBy(c => c.MaxWeight).Select(c => $"{c.MinWeight}-{c.MaxWeight}"));

        [Fact]
        public void An_imported_tournament_is_read_back_with_all_its_parts()
        {
            Tournament model = TestTournament.Build();
            // Both ImportService calls are made, in this order, before anything is read back.
            ImportService.ImportTournament(model);
            ImportService.PopulateWeightCategories(model);

            Assert.Contains(TournamentService.GetLocalTournaments(), t => t.Id == model.Id);
            Tournament stored = TournamentService.GetTournament(model.Id);
            // A fresh import has State 1 and a valid hash.
            Assert.Equal(1, stored.State);
            Assert.True(stored.IsHashValid);
            Assert.True(stored.IsPatternFormatSelected);
            Assert.False(stored.IsPowerBreakingFormatSelected);
            Assert.Equal("9:00-11:00", TournamentService.GetTournamentSettings(model.Id).WeightingTimeRange);
            Assert.Equal("Тхэквондо ИТФ", TournamentService.GetSportSettings(model.SportId).Name);

            Tournament extra = TournamentService.GetTournamentWithExtraInfo(model.Id);
            Assert.Equal(new[] { "Девушки", "Юноши" }, extra.WeightCategories.Select(c => c.Name));
            Assert.Equal(new[] { "Девушки ФК", "Юноши ФК" }, extra.PatternCategories.Select(c => c.Name).OrderBy(n => n));
            // The titles come back in their Order sequence, with ГС and ГСек (negative orders)
            // first.
            Assert.Equal(new[] { "ГС", "ГСек", "АЖ", "Р", "БС" }, extra.JudgeTitles.Select(t => t.ShortName));
            Assert.Equal(new[] { "KO", "DSQ" }, extra.TerminationReasons.Select(r => r.Code));
            // The main judge and the chief secretary become staff, each also in the appeal jury.
            Assert.Equal(new[] { "ГС", "АЖ" }, extra.Staff.Single(s => s.LastName == "Иванов").Roles.Select(r => r.ShortName));
            // The same roles are also read through GetTournamentWithStaff.
            Assert.Equal(new[] { "ГСек", "АЖ" }, TournamentService.GetTournamentWithStaff(model.Id).Staff.Single(s => s.LastName == "Петрова").Roles.Select(r => r.ShortName));

            Tournament withCategories = TournamentService.GetTournamentWithCategories(model.Id);
            Assert.Equal("0-35000 35000-40000 40000-1000000", Bounds(withCategories, "Юноши"));
            Assert.Equal("0-40000 40000-1000000", Bounds(withCategories, "Девушки"));
            Assert.Equal(2, withCategories.PatternCategories.Count);

            Team[] teams = TeamService.GetTournamentTeams(model.Id).ToArray();
            Assert.Equal(new[] { "Тигр", "Дракон" }, teams.Select(t => t.ShortName));
            TeamRepresentitive coach = teams[0].TeamMembers.Single();
            Assert.Equal("Coach Judge", string.Join(" ", coach.Statuses.OrderBy(s => s)));
            Assert.Equal(new[] { "Волков", "Зайцева", "Лебедев" }, coach.Sportsmen.Select(s => s.LastName).OrderBy(n => n));
            Assert.All(coach.Sportsmen, s => Assert.Contains(s.TournamentFormatAssessments, a => a.FormatAssessment == FormatAssessment.Combat && a.IsActive && !a.Confirmed));
            // Guid.Empty as the structure id applies no age filter, so both teams are returned.
            Assert.Equal(2, TeamService.GetTournamentTeams(model.Id, Guid.Empty).Count());
            // Nobody is admitted yet, so no team takes part in fights.
            Assert.Empty(TeamService.GetTournamentTeams(model.Id, FormatAssessment.Combat));
        }

        [Fact]
        public void Updating_from_the_site_replaces_the_chosen_parts_and_a_repeat_changes_nothing()
        {
            Tournament model = TestTournament.Import();
            // State is set to 2 first. The update must keep it, because the check below still
            // expects 2.
            TournamentService.UpdateTournamentState(model, 2);
            model.Name = "Кубок области";
            // The new text changes the boys' tops from 35 and 40 to 35 and 42.
            model.WeightCategories[0].WeightRange = "35, 42, 42+";
            // The ages change too: the dropped divisions are found by the stored ones.
            model.WeightCategories[0].MaxAge = 14;
            // Removing the second weight category must drop the girls' categories from the stored
            // tournament.
            model.WeightCategories.RemoveAt(1);
            model.WeightCategories.Add(new WeightCategory { Id = Guid.NewGuid(), Name = "Кадеты", Gender = Gender.Male, MinAge = 14, MaxAge = 15, AgeCategory = 1, WeightRange = "50, 50+" });
            // Removes the fifth title (БС) and renames the fourth (Р). The new title takes Order
            // 3, so it goes last.
            model.JudgeTitles.RemoveAt(4);
            model.JudgeTitles[3].Name = "Рефери ринга";
            model.JudgeTitles.Add(new JudgeTitle { Id = Guid.NewGuid(), Name = "Секундометрист", ShortName = "С", Order = 3 });
            model.TerminationReasons.RemoveAt(1);
            model.Teams.Add(TestTournament.Team("Барс", "Тула", TestTournament.Coach("Борис", "Барсов", MemberStatus.Coach),
                TestTournament.Athlete("Павел", "Барсов", Gender.Male, new DateTime(2012, 1, 1), 36000)));

            // The same model is applied twice. The second pass must leave exactly the same state,
            // with no duplicated categories, titles or teams.
            for (int i = 0; i < 2; i++)
            {
                // All five flags are true, so every part of the tournament is replaced from the
                // model.
                ImportService.UpdateTournament(model, true, true, true, true, true);

                Tournament stored = TournamentService.GetTournamentWithExtraInfo(model.Id);
                Assert.Equal("Кубок области", stored.Name);
                Assert.Equal(2, stored.State);
                Assert.True(stored.IsHashValid);
                Assert.Equal(new[] { "Кадеты", "Юноши" }, stored.WeightCategories.Select(c => c.Name).OrderBy(n => n));
                Assert.Equal(new[] { "Главный судья", "Главный секретарь", "Апелляционное жюри", "Рефери ринга", "Секундометрист" }, stored.JudgeTitles.Select(t => t.Name));
                Assert.Equal(new[] { "KO" }, stored.TerminationReasons.Select(r => r.Code));
                Tournament withCategories = TournamentService.GetTournamentWithCategories(model.Id);
                Assert.Equal("0-35000 35000-42000 42000-1000000", Bounds(withCategories, "Юноши"));
                Assert.Equal("0-50000 50000-1000000", Bounds(withCategories, "Кадеты"));
                // Five categories: three boys' and two for the new cadet division.
                Assert.Equal(5, withCategories.TournamentCategorys.Count);
                Assert.Equal(new[] { "Барс", "Дракон", "Тигр" }, TeamService.GetTournamentTeams(model.Id).Select(t => t.ShortName).OrderBy(n => n));
            }
        }

        [Fact]
        public void A_tournament_without_judge_titles_is_imported()
        {
            Tournament model = TestTournament.Build();
            // Clearing the titles also leaves the imported main judge and chief secretary with no
            // title to take.
            model.JudgeTitles.Clear();
            TestTournament.Import(model);

            Assert.Empty(TournamentService.GetTournamentWithExtraInfo(model.Id).JudgeTitles);
        }

        [Fact]
        public void A_failed_update_is_reported_and_saves_nothing()
        {
            Tournament model = TestTournament.Import();
            model.Name = "Кубок области";
            // A team without a short name cannot be stored.
            model.Teams.Add(new Team { Id = Guid.NewGuid(), Name = "СК Барс", City = "Тула" });

            // Any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => ImportService.UpdateTournament(model, true, true, true, true, true));
            // The name change is not stored either, even though only the team was invalid, so
            // nothing from the failed update is saved.
            Assert.Equal("Кубок города", TournamentService.GetTournament(model.Id).Name);
        }

        [Fact]
        public void A_team_from_a_spreadsheet_joins_the_tournament_and_its_athletes_are_admitted()
        {
            Tournament model = TestTournament.Import();
            // As a version-1 application gives it: one active Combat entry with an empty id.
            Sportsman athlete = TestTournament.Athlete("Павел", "Барсов", Gender.Male, new DateTime(2012, 1, 1), 36000);
            Team team = TestTournament.Team("<Барс>", "Тула", TestTournament.Coach("Борис", "Барсов", MemberStatus.Coach), athlete);
            team.TournamentId = model.Id;

            // The team is imported on its own into the existing tournament, through its
            // TournamentId.
            Team stored = ImportService.ImportTeam(team);

            // The angle brackets in the short name are stored as double quotes.
            Assert.Equal("\"Барс\"", stored.ShortName);
            Assert.Equal("Барсов", stored.TeamMembers.Single().Sportsmen.Single().LastName);
            Assert.Equal(3, TeamService.GetTournamentTeams(model.Id).Count());
            // Confirming the athlete for Combat is what puts him into an active category.
            TournamentService.BatchUpdateSportsmenConfirmation(model.Id, new List<Guid> { athlete.Id }, model.SportSettings, FormatAssessment.Combat);
            // His 36000 g places him in the boys' 35000-40000 band, and he is its only confirmed
            // member.
            Assert.Equal("Барсов", TournamentService.GetActiveTournamentCategories(model.Id).Single(c => c.MaxWeight == 40000).People.Single().LastName);
        }

        [Fact]
        public void A_team_without_statuses_or_formats_is_imported_and_statuses_belong_to_their_member()
        {
            Tournament model = TestTournament.Import();
            Sportsman athlete = TestTournament.Athlete("Павел", "Барсов", Gender.Male, new DateTime(2012, 1, 1), 36000);
            // Both collections are null, to show that the import accepts a team with no statuses
            // and no formats.
            athlete.TournamentFormatAssessments = null;
            TeamRepresentitive coach = TestTournament.Coach("Борис", "Барсов");
            coach.Statuses = null;
            Team team = TestTournament.Team("Барс", "Тула", coach, athlete);
            team.TournamentId = model.Id;

            Assert.Equal("Барсов", ImportService.ImportTeam(team).TeamMembers.Single().Sportsmen.Single().LastName);
            // A member entity with no statuses becomes a client member with an empty, not null,
            // Statuses list.
            Assert.Empty(TeamConverter.ToClient(new TeamEntity { TeamMembers = new List<TeamRepresentitiveEntity> { new TeamRepresentitiveEntity() } }).TeamMembers.Single().Statuses);
            coach.Statuses = new List<MemberStatus> { MemberStatus.Coach };
            // Each status turned into an entity is tied to its own member through CoachId.
            Assert.Equal(coach.Id, TeamMemberConverter.ToServer(coach).Statuses.Single().CoachId);
        }
    }
}
