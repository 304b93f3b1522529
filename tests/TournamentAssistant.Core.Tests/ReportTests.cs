/*
 * Checks the report models that ReportService and ReportManager build from one shared played
 * tournament. The tournament is built once, lazily, when a test first needs it. Most calls take
 * the tournament id and an age structure id: Guid.Empty or null reports on the whole tournament,
 * and Seniors narrows the report to that structure. The ReportManager methods that take two
 * objects are called through Func delegates, so one list can cover every area sheet. The area test
 * moves a category, so it works on a copy of its own and does not change the shared tournament.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Reporting;
using TournamentAssistant.Core.Reporting.Models;
using TournamentAssistant.Core.Services;
using Xunit;

namespace TournamentAssistant.Core.Tests
{
    /// <summary>
    /// The reports read one played tournament (see TestTournament.Played) with a staff member on
    /// the weigh-in and an age structure "Старшие" of 12-13 years, which takes in Смирнов,
    /// Волков, Лебедев and Зайцева.
    /// </summary>
    [Collection("Database")]
    public class ReportTests
    {
        /// <summary>
        /// Lazy builds the tournament once for every test in the class. The structure returned by
        /// AddUpdateTournamentStructure is added to the model's list so that Seniors can read its
        /// id.
        /// </summary>
        private static readonly Lazy<Tournament> Played = new Lazy<Tournament>(() =>
        {
            Tournament model = TestTournament.Played();
            model.TournamentStructures.Add(TournamentService.AddUpdateTournamentStructure(new TournamentStructure { TournamentId = model.Id, Name = "Старшие", MinAge = 12, MaxAge = 13 }));
            JudgeTitle referee = TournamentService.GetTournamentWithStaff(model.Id).JudgeTitles.Single(t => t.ShortName == "Р");
            TournamentService.AddUpdateJury(new TournamentStaff { FirstName = "Семен", MiddleName = "Ильич", LastName = "Семенов", City = "Тула", IsOnWeighing = true, Roles = new[] { referee } }, model.Id);
            return model;
        });

        /// <summary>
        /// Each use reads Played.Value, so the first test that needs the tournament triggers the
        /// build.
        /// </summary>
        private static Guid Id => Played.Value.Id;

        private static Guid Seniors => Played.Value.TournamentStructures[0].Id;

        private static Guid TeamId(string shortName) => Played.Value.Teams.Single(t => t.ShortName == shortName).Id;

        /// <summary>
        /// Joins one text per row with ", ", so a whole table can be compared as a single string.
        /// </summary>
        private static string Rows<T>(IEnumerable<T> rows, Func<T, string> row) => string.Join(", ", rows.Select(row));

        [Fact]
        public void Cover_header_and_signatures()
        {
            // Without a structure the title is the tournament name. With Seniors it becomes the
            // structure name in capitals.
            CoverPageModel cover = ReportManager.GetCoverPageModel(Id, null);
            Assert.Equal("МОСКВА, 2024|Федерация 'Восток'|КУБОК ГОРОДА", $"{cover.CityDate}|{cover.Organizer}|{cover.TournamentTitle}");
            Assert.Equal("СТАРШИЕ", ReportManager.GetCoverPageModel(Id, Seniors).TournamentTitle);
            MainHeaderModel header = ReportManager.GetMainHeaderModel(Id);
            // Logo is empty here, so the string ends with the separator.
            Assert.Equal($"Москва|КУБОК ГОРОДА|{TournamentService.GetTournament(Id).TournamentDate}|", $"{header.City}|{header.Title}|{header.Date}|{header.Logo}");

            ReportSignsModel signs = ReportService.GetReportSignModel(Id);
            // The chief judge and the chief secretary sign. DisplaySignaturesAndStamp is False
            // because this tournament never turns it on.
            Assert.Equal("Иванов Иван|Петрова Анна|False", $"{signs.Judge1Fio}|{signs.Judge2Fio}|{signs.DisplaySignaturesAndStamp}");
            Assert.Equal("Иванов Иван", ReportManager.GetReportSignsModel(Id).Judge1Fio);
            // Without the chief judge and secretary titles the signatures stay empty.
            Tournament untitled = TestTournament.Build();
            // The titles with a negative Order are ГС (-2) and ГСек (-1), which are the two titles
            // that the signatures come from.
            untitled.JudgeTitles.RemoveAll(t => t.Order < 0);
            ReportSignsModel unsigned = ReportService.GetReportSignModel(TestTournament.Import(untitled).Id);
            Assert.Equal("|", $"{unsigned.Judge1Fio}|{unsigned.Judge2Fio}");
        }

        [Fact]
        public void Weigh_in_protocol()
        {
            // Guid.Empty covers the whole tournament, so there is one protocol for each of the
            // four categories.
            List<CategoryWeightingProtocolModel> protocol = ReportService.GetWeightingProtocolInfo(Id, Guid.Empty);

            Assert.Equal(4, protocol.Count);
            Assert.Equal("10-13", protocol[0].Age);
            // The short name of the staff member added with IsOnWeighing.
            Assert.Equal("Семенов С.И.", protocol[0].JuryOneOnWeighing);
            Assert.Equal("1 Волков Денис Тигр/Москва 34 кг., 2 Лебедев Артем Тигр/Москва 34.500 кг., 3 Смирнов Алексей Дракон/Москва 33 кг.",
                Rows(protocol[0].People, p => $"{p.Number} {p.Fio} {p.Team} {p.CurrentWeight}"));
            // Null gives the same whole-tournament result as Guid.Empty.
            Assert.Equal(4, ReportManager.GetWeightingProtocolModels(Id, null).Count);
            // The categories are for 10-13 years, so none lies inside the structure of 12-13.
            Assert.Empty(ReportManager.GetWeightingProtocolModels(Id, Seniors));
        }

        [Fact]
        public void Places_in_weight_and_pattern_categories()
        {
            List<PlacesInCategoryModel> places = ReportService.GetPlacesInCategoriesModels(Id, Guid.Empty);

            Assert.Equal(4, places.Count);
            // The category name also carries the number of participants.
            Assert.Contains("Участников: 3", places[0].CategoryName);
            Assert.Equal("1 Волков Денис Тигр, 2 Смирнов Алексей Дракон, 3 Лебедев Артем Тигр", Rows(places[0].People, p => $"{p.Place} {p.Fio} {p.Team}"));
            Assert.Equal("Попов Илья", places[1].People.Single().Fio);
            // Passing only the id gives the same people as the whole-tournament call above.
            Assert.Equal(3, ReportManager.GetPlacesInCategoriesModels(Id)[0].People.Count);
            Assert.Equal(4, ReportManager.GetFullPlacesInCategoriesModels(Id, null).Count);

            List<PlacesInCategoryModel> patterns = ReportService.GetPlacesInPatternCategoriesModels(Id, Guid.Empty);
            Assert.Equal("1 Смирнов Алексей, 2 Волков Денис", Rows(patterns[0].People, p => $"{p.Place} {p.Fio}"));
            Assert.Equal("Орлова Мария", ReportManager.GetFullPlacesInPatternCategoriesModels(Id)[1].People.Single().Fio);
        }

        [Fact]
        public void Teams_protocol_people_and_jury_lists()
        {
            List<TeamsFinalProtocolModel> teams = ReportService.GetTeamsFinalProtocolModels(Id, Guid.Empty);
            // The two teams, each with its people and their places.
            Assert.Equal("Дракон, Тигр", Rows(teams, t => t.Team));
            Assert.Equal("Смирнов Алексей 2, Попов Илья 1, Орлова Мария 1", Rows(teams[0].People, p => $"{p.Fio} {p.Place}"));
            Assert.Equal(2, ReportManager.GetTeamsFinalProtocolModels(Id).Count);

            List<TournamentPeopleModel> people = ReportService.GetTournamentPeople(Id).ToList();
            Assert.Equal("Волков Денис Тигр Кузнецов О. Казань 1", $"{people[0].DisplayName} {people[0].Team} {people[0].Coach} {people[0].Region} {people[0].Place}");
            // All six sportsmen of the tournament are in the protocol.
            Assert.Equal(6, ReportManager.GetTournamentProtocolModel(Id).People.Count);

            // The two imported staff members and the one added in Played.
            Assert.Equal(3, ReportService.GetTournamentStaff(Id, Guid.Empty).Count());
            // The roles are joined with "; " in title order.
            Assert.Equal("1 Иванов Иван Иванович ГС; АЖ, 2 Петрова Анна Сергеевна ГСек; АЖ, 3 Семенов Семен Ильич Р",
                Rows(ReportManager.GetTournamentJuryModel(Id).Jury, j => $"{j.Number} {j.FullName} {j.Roles}"));

            // The Тигр coach also holds the Judge status, and Тигр is the team with 1 in the jury
            // column.
            Assert.Equal("1 Дракон Москва 3 1 0 3, 2 Тигр Казань 3 1 1 3",
                Rows(ReportManager.GetTournamentTeamsModel(Id).Teams, t => $"{t.Number} {t.Team} {t.Region} {t.Sportsmen} {t.Coaches} {t.Jury} {t.Allowed}"));
        }

        [Fact]
        public void Team_application()
        {
            // In the application, each sportsman is listed with the short name of their coach.
            TeamSportsmenModel sportsmen = ReportService.GetTeamSportsmensModel(TeamId("Дракон")).Single();
            Assert.Equal("Орлова Мария Сидоров П., Попов Илья Сидоров П., Смирнов Алексей Сидоров П.", Rows(sportsmen.TeamMembers, m => $"{m.Fio} {m.Coach}"));
            Assert.Equal(3, ReportManager.GetTeamSportsmensModel(TeamId("Дракон"), null).Single().TeamMembers.Count);

            TeamRepresentitiveModel coach = ReportService.GetTeamRepresentitivesModel(TeamId("Тигр")).Single().Representitives.Single();
            // The coach and judge flags print as "+".
            Assert.Equal("Кузнецов О. Казань + +", $"{coach.Fio} {coach.City} {coach.IsCoach} {coach.IsJudge}");
            Assert.Equal("Сидоров П.", ReportManager.GetTeamRepresentitivesModel(TeamId("Дракон")).Single().Representitives.Single().Fio);
        }

        [Fact]
        public void Team_results_and_coach_rating_also_by_age_structure()
        {
            // Points are 10, 5 and 1 for first, second and third. Дракон has 2×10 + 1×5 = 25, and
            // Тигр has 2×10 + 1×1 = 21.
            Assert.Equal("1 Дракон 2 1 0 25, 2 Тигр 2 0 1 21", Rows(ReportService.GetTournamentTeamsResults(Id, Guid.Empty, 10, 5, 1), t => $"{t.Place} {t.TeamName} {t.FirstPlaces} {t.SecondPlaces} {t.ThirdPlaces} {t.Rank}"));
            // Within Seniors, Тигр keeps all 21 points, while Дракон keeps only one second place,
            // worth 5.
            Assert.Equal("1 Тигр 21, 2 Дракон 5", Rows(ReportManager.GetTeamsResultModel(Id, Seniors, 10, 5, 1).Teams, t => $"{t.Place} {t.Team} {t.Rank}"));

            Assert.Equal("1 Сидоров П. Дракон 25, 2 Кузнецов О. Тигр 21", Rows(ReportService.GetTournamentCoachesRating(Id, Guid.Empty, 10, 5, 1), c => $"{c.Place} {c.Fio} {c.TeamName} {c.Rank}"));
            // With points 3, 2 and 1, the Тигр coach gets 2×3 + 1 = 7 and the Дракон coach gets
            // one second place, 2.
            Assert.Equal("1 Кузнецов О. 7, 2 Сидоров П. 2", Rows(ReportManager.GetCoachesRatingModel(Id, Seniors, 3, 2, 1).Coaches, c => $"{c.Place} {c.Fio} {c.Rank}"));
        }

        [Fact]
        public void Bracket_sheets_by_area()
        {
            // There is one BracketsModel, and its first bracket is the boys' category. ToUpper
            // makes the name check ignore case.
            BracketModel boys35 = ReportManager.GetTournamentBracketsModel(Id).Single().Brackets[0];
            Assert.Contains("ВОЛКОВ", boys35.CategoryBracket.ToUpper());
            Assert.Equal("A", boys35.Letter);
            Assert.Contains("СМИРНОВ", ReportManager.GetPatternTournamentBracketsModel(Id).Single().Brackets[0].CategoryBracket.ToUpper());
            // Everything is on area 1: all, area 1, final report, areas 2-5.
            var sheets = new Func<object, object, List<BracketsModel>>[]
            {
                ReportManager.GetTournamentBracketsModel, ReportManager.GetTournamentBracketsFirstRingModel, ReportManager.GetTournamentBracketsModelForFinalReport,
                ReportManager.GetTournamentBracketsSecondRingModel, ReportManager.GetTournamentBracketsThirdRingModel, ReportManager.GetTournamentBracketsForthRingModel,
                ReportManager.GetTournamentBracketsFifthRingModel, ReportManager.GetPatternTournamentBracketsModel, ReportManager.GetPatternTournamentBracketsFirstRingModel,
                ReportManager.GetPatternTournamentBracketsModelForFinalReport, ReportManager.GetPatternTournamentBracketsSecondRingModel,
                ReportManager.GetPatternTournamentBracketsThirdRingModel, ReportManager.GetPatternTournamentBracketsForthRingModel, ReportManager.GetPatternTournamentBracketsFifthRingModel
            };
            // Each delegate is called as sheet(Id, null). The four weight brackets and the two
            // pattern brackets appear only on the all, area 1 and final-report sheets.
            Assert.Equal("4 4 4 0 0 0 0 2 2 2 0 0 0 0", string.Join(" ", sheets.Select(sheet => sheet(Id, null).Single().Brackets.Count)));
        }

        /// <summary>
        /// Shows each round by its name and lists its pairs as order, left name and right name.
        /// </summary>
        private static string Bouts(AreaCategoriesModel area) =>
            string.Join("; ", area.Pairs.Select(r => $"{r.RoundName}: " + Rows(r.Pairs, p => $"{p.Order} {p.LeftName} - {p.RightName}")));

        [Fact]
        public void Fight_protocol_and_bout_order_of_each_area()
        {
            // The fight protocol expects a semifinal and a final, and the final's right side
            // prints empty.
            const string bouts = "Полуфинал: 1 СМИРНОВ АЛЕКСЕЙ - ЛЕБЕДЕВ АРТЕМ; Финальный поединок: 2 ВОЛКОВ ДЕНИС - ";
            Assert.Equal(bouts, Bouts(ReportManager.GetFightProtocolModel(Id, null, 1, true, true, true, true, true, true, true, null)));
            // Turning off the fifth flag leaves only the final.
            Assert.Equal("Финальный поединок: 2 ВОЛКОВ ДЕНИС - ", Bouts(ReportManager.GetFightProtocolModel(Id, null, 1, true, true, true, true, false, true, true, null)));

            // This is a copy of its own, because UpdateCategoryArea changes the stored category
            // and the shared tournament must stay on area 1.
            Tournament model = TestTournament.Played();
            // The only active category with three people.
            Guid boys35 = TournamentService.GetActiveTournamentCategories(model.Id).Single(c => c.PeopleCount == 3).Id;
            var areas = new Func<object, object, AreaCategoriesModel>[]
            {
                ReportManager.GetCategoriesPairOrdersModelOneArea, ReportManager.GetCategoriesPairOrdersModelTwoAreas, ReportManager.GetCategoriesPairOrdersModelThreeAreas,
                ReportManager.GetCategoriesPairOrdersModelForAreas, ReportManager.GetCategoriesPairOrdersModelFiveAreas
            };
            for (int area = 1; area <= 5; area++)
            {
                // Each pass moves the category to the next area and then asks that area's method
                // for its bouts, which must be the same as on area 1.
                TournamentService.UpdateCategoryArea(boys35, area);
                AreaCategoriesModel orders = areas[area - 1](model.Id, null);
                Assert.Equal(area, orders.Area);
                Assert.Equal(bouts, Bouts(orders));
            }
            // An area with no category to fight in has no bouts.
            Assert.Empty(ReportManager.GetCategoriesPairOrdersModelTwoAreas(Id, null).Pairs);
        }

        [Fact]
        public void Each_third_place_bout_follows_the_semifinals_of_its_own_category()
        {
            Tournament model = TestTournament.Build();
            // The added weights, 32 kg and 36-39 kg, fall into the 35 kg and 40 kg boys'
            // categories, so that each of them has semifinals.
            model.Teams[0].TeamMembers[0].Sportsmen.AddRange(new[] { 32000, 36000, 37000, 39000 }.Select(w =>
                TestTournament.Athlete("Иван", "Иванов" + w, Gender.Male, new DateTime(2012, 1, 1), w)));
            AreaCategoriesModel orders = ReportManager.GetCategoriesPairOrdersModelOneArea(TestTournament.Played(model).Id, null);

            // Semifinals 1-2 (35 kg) and 3-4 (40 kg) come first, then the bouts for third place.
            Assert.Equal("5 1-2, 6 3-4", Rows(orders.Pairs.Where(r => r.Round == -50).SelectMany(r => r.Pairs), p => $"{p.Order} {p.LeftOrder}-{p.RightOrder}"));
        }
    }
}
