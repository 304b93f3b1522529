/*
 * Builds a sample tournament in memory and takes it through the services step by step: Build makes
 * fresh objects, Import stores them, Admitted confirms every sportsman, and Played draws, binds
 * and places each active category. Each stage calls the one before it, so a test can start at
 * whichever stage it needs and may pass in its own model. Ids are new Guids on every Build, while
 * draw numbers and places depend only on names and the two fixed orders, so results repeat from
 * run to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.Core.Tests
{
    /// <summary>
    /// A tournament as the web site's JSON gives it, with fresh ids on every call, so each test
    /// works on a tournament of its own. Boys 35 kg: Смирнов, Волков, Лебедев; boys 40 kg: Попов;
    /// girls 40 kg: Орлова; girls 40+ kg: Зайцева. Смирнов, Волков and Орлова also do patterns.
    /// </summary>
    internal static class TestTournament
    {
        /// <summary>
        /// A name's index is its finishing position, and Rank turns it into a place within a
        /// category: in boys 35 kg, Волков (0), Смирнов (1) and Лебедев (2) get places 1, 2 and 3.
        /// A category with one sportsman, such as Попов's, gets place 1. A name missing from the
        /// array has index -1 and would rank ahead of every listed name.
        /// </summary>
        private static readonly string[] CombatOrder = { "Волков", "Смирнов", "Лебедев", "Попов", "Орлова", "Зайцева" };
        /// <summary>
        /// With Смирнов and Волков in one category, Смирнов gets place 1 and Волков gets place 2,
        /// and Орлова gets place 1 on her own.
        /// </summary>
        private static readonly string[] PatternOrder = { "Смирнов", "Волков", "Орлова" };

        public static Tournament Build()
        {
            // The same Guid serves as SportId and as SportSettings.Id, which links the tournament
            // to its settings.
            var sportId = Guid.NewGuid();
            return new Tournament
            {
                Id = Guid.NewGuid(), Name = "Кубок города", StartDate = new DateTime(2024, 5, 10), FinishDate = new DateTime(2024, 5, 11),
                Organizer = "Федерация \"Восток\"", Region = "Московская область", City = "Москва", Address = "ул. Спортивная, 1",
                Sport = "Тхэквондо", TournamentType = TournamentType.SingleEliminationOneThirdPlace, WeightingTimeRange = "9:00-11:00",
                MainJudge = "Иванов Иван Иванович", ChiefSecretary = "Петрова Анна Сергеевна",
                IsFightFormatAllowed = true, IsPatternFormatAllowed = true, SportId = sportId,
                SportSettings = new SportSettings { Id = sportId, Name = "Тхэквондо ИТФ", RingName = "Ринг", TechQualificationName = "гып", TechQualificationRange = "10, 9, 8, 7, 6, 5, 4, 3, 2, 1" },
                WeightCategories = { Weights("Юноши", Gender.Male, "35, 40, 40+"), Weights("Девушки", Gender.Female, "40, 40+") },
                PatternCategories = { Patterns("Юноши ФК", Gender.Male), Patterns("Девушки ФК", Gender.Female) },
                JudgeTitles =
                {
                    Title("Главный судья", "ГС", -2, GroundJuryStatus.MainJudge), Title("Главный секретарь", "ГСек", -1, GroundJuryStatus.ChiefSecretary),
                    Title("Апелляционное жюри", "АЖ", 0, GroundJuryStatus.AppelationJury), Title("Рефери", "Р", 1, GroundJuryStatus.Referee),
                    Title("Боковой судья", "БС", 2, GroundJuryStatus.SideJudge)
                },
                TerminationReasons = { Reason("Нокаут", "KO", 1), Reason("Дисквалификация", "DSQ", 2) },
                Teams =
                {
                    Team("Дракон", "Москва", Coach("Петр", "Сидоров", MemberStatus.Coach),
                        Athlete("Алексей", "Смирнов", Gender.Male, new DateTime(2012, 3, 1), 33000, 2),
                        Athlete("Илья", "Попов", Gender.Male, new DateTime(2013, 1, 15), 38000),
                        Athlete("Мария", "Орлова", Gender.Female, new DateTime(2012, 6, 1), 39000, 3)),
                    Team("Тигр", "Казань", Coach("Олег", "Кузнецов", MemberStatus.Coach, MemberStatus.Judge),
                        Athlete("Денис", "Волков", Gender.Male, new DateTime(2012, 2, 2), 34000, 5),
                        Athlete("Артем", "Лебедев", Gender.Male, new DateTime(2011, 9, 9), 34500),
                        Athlete("Ольга", "Зайцева", Gender.Female, new DateTime(2011, 5, 5), 45000))
                }
            };
        }

        /// <summary>Imports a tournament as the App's download does: its weight categories are made when it is new.</summary>
        public static Tournament Import(Tournament model = null)
        {
            model = model ?? Build();
            // This is checked before ImportTournament, so importing the same model a second time,
            // with the same ids, skips PopulateWeightCategories.
            bool isNew = TournamentService.GetTournament(model.Id) == null;
            ImportService.ImportTournament(model);
            if (isNew)
            {
                ImportService.PopulateWeightCategories(model);
            }
            return model;
        }

        /// <summary>Imports and admits everyone at the weigh-in, for fights and patterns.</summary>
        public static Tournament Admitted(Tournament model = null)
        {
            model = Import(model);
            // Every sportsman of every team is confirmed in one batch call with the tournament's
            // SportSettings.
            TournamentService.BatchUpdateSportsmenConfirmation(model.Id, People(model).Select(p => p.Id).ToList(), model.SportSettings, FormatAssessment.None);
            return model;
        }

        /// <summary>Admits everyone, draws every category on area 1 and saves places by CombatOrder and PatternOrder.</summary>
        public static Tournament Played(Tournament model = null)
        {
            model = Admitted(model);
            TournamentService.AddUpdateTournamentPatternSettings(new PatternSettings { TournamentId = model.Id });
            // Categories are read back through the service rather than from the model, so the
            // weight categories created during Import are included.
            foreach (TournamentCategory category in TournamentService.GetActiveTournamentCategories(model.Id))
            {
                // Sortition numbers are fixed before the brackets are bound and given an execution
                // order, and the category is saved only after places and area are set.
                Draw(category.BracketsInfo);
                BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, category.BracketsInfo.ExecutionSchema, true);
                BracketsHelper.SetExecutionOrder(category);
                foreach (ShortSportsmanInfo info in category.BracketsInfo.SportsmenInfo)
                {
                    // Places come from CombatOrder among the category's own People, not from the
                    // bracket.
                    info.Place = Rank(category.People, info.Id, CombatOrder);
                }
                category.Area = 1;
                TournamentService.SaveTournamentCategory(category);
            }
            foreach (PatternCategory category in TournamentService.GetActiveTournamentPatternCategories(model.Id))
            {
                Draw(category.BracketsInfo);
                BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, category.BracketsInfo.ExecutionSchema, true);
                BracketsHelper.SetExecutionOrder(category);
                foreach (ShortSportsmanInfo info in category.BracketsInfo.SportsmenInfo)
                {
                    // Pattern places are stored in PlaceInPatternCategory, separate from the
                    // combat Place.
                    info.PlaceInPatternCategory = Rank(category.People, info.Id, PatternOrder);
                }
                category.Area = 1;
                TournamentService.SaveTournamentPatternCategory(category);
            }
            return model;
        }

        /// <summary>
        /// Sportsmen hang off team members (the coach), not off the team directly, so two
        /// flattening steps are needed.
        /// </summary>
        public static IEnumerable<Sportsman> People(Tournament model) => model.Teams.SelectMany(t => t.TeamMembers).SelectMany(m => m.Sportsmen);

        /// <summary>
        /// Single throws when no sportsman or more than one has the last name; all six last names
        /// here are different.
        /// </summary>
        public static Sportsman Person(Tournament model, string lastName) => People(model).Single(p => p.LastName == lastName);

        /// <summary>The draw numbers follow the names, so the brackets come out the same every run.</summary>
        private static void Draw(BracketsInfo info)
        {
            // Ordinal comparison gives the same order on every machine and culture.
            info.SportsmenInfo.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            // Numbers are the 1-based position after sorting, so three sportsmen get 1, 2 and 3 in
            // name order.
            info.SportsmenInfo.ForEach(s => s.SortitionNumber = info.SportsmenInfo.IndexOf(s) + 1);
        }

        // The place is the rank within the category in the given finishing order.
        private static int Rank(List<Sportsman> people, Guid id, string[] order) =>
            people.Count(p => Array.IndexOf(order, p.LastName) < Array.IndexOf(order, people.Single(q => q.Id == id).LastName)) + 1;

        /// <summary>
        /// Every weight category uses the same 10–13 age range, and WeightRange is a
        /// comma-separated list whose last entry carries a plus, as in "35, 40, 40+".
        /// </summary>
        private static WeightCategory Weights(string name, Gender gender, string weightRange) =>
            new WeightCategory { Id = Guid.NewGuid(), Name = name, Gender = gender, MinAge = 10, MaxAge = 13, AgeRange = "10-13", AgeCategory = 1, WeightRange = weightRange };

        /// <summary>
        /// The pattern categories use a Tech qualification with MinValue 1 and MaxValue 10. Смирнов
        /// (2), Волков (5) and Орлова (3) have values in that range.
        /// </summary>
        private static PatternCategory Patterns(string name, Gender gender) =>
            new PatternCategory { Id = Guid.NewGuid(), Name = name, ExtraInfo = "1-10 гып", Gender = gender, MinAge = 10, MaxAge = 13, QualificationType = QualificationType.Tech, MinValue = 1, MaxValue = 10, IsBracketsExecutionType = true };

        /// <summary>
        /// Order runs from -2 for the main judge to 2 for the side judge.
        /// </summary>
        private static JudgeTitle Title(string name, string shortName, int order, GroundJuryStatus code) =>
            new JudgeTitle { Id = Guid.NewGuid(), Name = name, ShortName = shortName, Order = order, Code = code };

        /// <summary>
        /// The code string fills both ShortName and Code.
        /// </summary>
        private static TerminationReason Reason(string name, string code, int order) =>
            new TerminationReason { Id = Guid.NewGuid(), Name = name, ShortName = code, Code = code, Order = order };

        /// <summary>
        /// The statuses are a params list, so a coach can hold several roles; Кузнецов is both
        /// Coach and Judge.
        /// </summary>
        public static TeamRepresentitive Coach(string firstName, string lastName, params MemberStatus[] statuses) =>
            new TeamRepresentitive { Id = Guid.NewGuid(), FirstName = firstName, LastName = lastName, Statuses = statuses.ToList() };

        public static Team Team(string name, string city, TeamRepresentitive coach, params Sportsman[] sportsmen)
        {
            // The sportsmen are attached to the coach, and the coach becomes the team's only
            // member.
            coach.Sportsmen.AddRange(sportsmen);
            // The full name gets the "СК " prefix, and ShortName keeps the bare name.
            return new Team { Id = Guid.NewGuid(), Name = "СК " + name, ShortName = name, City = city, TeamMembers = { coach } };
        }

        /// <summary>
        /// The default techQualification of -1 means the athlete does combat only.
        /// </summary>
        public static Sportsman Athlete(string firstName, string lastName, Gender gender, DateTime dateOfBirth, int weight, int techQualification = -1)
        {
            var sportsman = new Sportsman
            {
                Id = Guid.NewGuid(), FirstName = firstName, LastName = lastName, Gender = gender, DateOfBirth = dateOfBirth, CurrentWeight = weight,
                City = "Москва", TechQualificationValue = techQualification
            };
            // Every athlete is entered for combat.
            sportsman.TournamentFormatAssessments.Add(new TournamentFormatAssessment { FormatAssessment = FormatAssessment.Combat, IsActive = true });
            // Any value of zero or more, including 0, also enters the athlete for individual
            // patterns.
            if (techQualification >= 0)
            {
                sportsman.TournamentFormatAssessments.Add(new TournamentFormatAssessment { FormatAssessment = FormatAssessment.PatternIndividual, IsActive = true });
            }
            return sportsman;
        }
    }
}
