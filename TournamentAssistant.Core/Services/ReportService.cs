/*
 * Turns stored tournament data into flat, display-ready models for printed reports: weighing
 * protocols, team rosters and representative lists, per-category placings for combat and pattern
 * events, per-team final protocols, signature blocks, and medal tables for teams and coaches.
 * Every public method is static and opens its own TournamentContext inside a using block. It loads
 * the needed graph with Include or a projection and disposes the context before returning, so no
 * state is kept between calls and they can be made in any order. Several methods share one
 * age-structure filter and one ordering of categories. Two private helpers resolve coaches to
 * teams and pick the weighing jury.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.Results;
using TournamentAssistant.Core.Reporting.Models;

namespace TournamentAssistant.Core.Services
{
    /// <summary>
    /// Holds no instance state; every member is static and each report is built from a fresh
    /// context.
    /// </summary>
    public class ReportService
    {
        /// <summary>
        /// Builds one weighing-protocol block per category that has at least one sportsman with an
        /// active, confirmed combat assessment. Each block lists those sportsmen alphabetically
        /// with weight, team/city and draw number. An empty Guid for structureId means no age
        /// filter; an unknown structure id or unknown tournament yields an empty list. lang is not
        /// read here.
        /// </summary>
        public static List<CategoryWeightingProtocolModel> GetWeightingProtocolInfo(Guid tournamentId, Guid structureId,
            string lang = "ru")
        {
            List<CategoryWeightingProtocolModel> result = new List<CategoryWeightingProtocolModel>();
            using (TournamentContext context = new TournamentContext())
            {
                // Teams with their members, and the staff, are loaded eagerly because
                // GetTeamCoaches and GetJuryOnWeighting walk them in memory after the query.
                TournamentEntity entity = context.Tournaments.Include(t => t.TournamentCategorys)
                    .Include(t => t.TournamentCategorys.Select(c => c.People))
                    .Include(t => t.Teams)
                    .Include(t => t.Teams.Select(c => c.TeamMembers))
                    .Include(t => t.Staff)
                    .SingleOrDefault(t => t.Id == tournamentId);

                if (entity != null)
                {
                    TournamentStructureEntity structure = null;
                    // Guid.Empty stands for all ages; any other value must name an existing
                    // structure.
                    if (structureId != Guid.Empty)
                    {
                        structure = context.TournamentStructures.FirstOrDefault(s => s.Id == structureId);
                        if (structure == null)
                        {
                            // A structure id that does not resolve gives an empty report instead
                            // of falling back to all categories.
                            return new List<CategoryWeightingProtocolModel>();
                        }
                    }

                    // Maps each team member id to its team, so a sportsman's CoachId can be turned
                    // into a team name below.
                    Dictionary<Guid, TeamEntity> coaches = GetTeamCoaches(entity);
                    GetJuryOnWeighting(entity, out string jury1, out string jury2, out string jury3);

                    // Categories with no registrations are dropped here. Categories whose
                    // registrants all lack a confirmed combat assessment are dropped later by the
                    // empty check.
                    IEnumerable<TournamentCategoryEntity> categorys = entity.TournamentCategorys.Where(c => c.People.Count > 0);
                    if (structure != null)
                    {
                        // A category is kept only when its whole age span lies inside the
                        // structure's span: with a 10–15 structure, a 10–12 category stays and an
                        // 8–12 category is dropped.
                        categorys = categorys.Where(c => c.MinAge >= structure.MinAge && c.MaxAge <= structure.MaxAge);
                    }

                    // Orders by gender descending first, then upper age and weight limits, then
                    // name and group number, so the split groups of one category sit next to each
                    // other; ToList fixes the order before the loop.
                    foreach (TournamentCategoryEntity cat in categorys.OrderByDescending(r => (int)r.Gender).ThenBy(r => r.MaxAge).ThenBy(r => r.MaxWeight).ThenBy(r => r.Name).ThenBy(r => r.GroupNumber).ToList())
                    {
                        // Number is assigned after sorting, so it is the 1-based row position in
                        // alphabetical order, not a stored value. Double quotes in team and city
                        // are swapped for apostrophes, and a sportsman whose CoachId is not in the
                        // map gets only the city part.
                        PersonWeightingProtocolModel[] people = cat.People.Where(p => p.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.Combat && f.IsActive && f.Confirmed))
                            .OrderBy(p => p.LastName).ThenBy(p => p.FirstName)
                            .Select((p, i) => new PersonWeightingProtocolModel
                            {
                                Fio = p.FullNameWithoutMiddleName,
                                CurrentWeight = GlobalHelper.GetWeightString(p.CurrentWeight, true),
                                Team = GlobalHelper.CombineStrings(coaches.ContainsKey(p.CoachId) ? coaches[p.CoachId].ShortName.Replace("\"", "'") : "", p.City?.Replace("\"", "'"), "/"),
                                SortitionNumber = entity.UseManualSortition ? p.ManualSortition == 0 ? p.ManualSortition : p.ManualSortition : p.SortitionNumber,
                                Number = i + 1
                            }).ToArray();

                        // A category left without eligible people produces no block at all.
                        if (people.Length == 0)
                        {
                            continue;
                        }

                        // ages holds the text shown in the Age column, which is also stripped out
                        // of the category name below.
                        string ages = GlobalHelper.AgeRange(cat.MinAge, cat.MaxAge);
                        // With year-based ages the column shows birth years instead: for start
                        // year Y and a 10–12 category, minAge is Y-12 and maxAge is Y-10, so the
                        // earlier birth year comes first.
                        if (entity.YearBasedAge)
                        {
                            int minAge = entity.StartDate.Year - cat.MaxAge;
                            int maxAge = entity.StartDate.Year - cat.MinAge;
                            ages = $"{minAge}-{maxAge}";
                        }

                        // Padded with a space on both sides because it is concatenated directly
                        // between the name and the group suffix.
                        string weight = $" {GlobalHelper.GetCategoryWeightRange(cat.MinWeight, cat.MaxWeight)} ";
                        // Only subcategories, those with a ParentCategoryId, get the group-letter
                        // suffix.
                        string group = !cat.ParentCategoryId.HasValue ? string.Empty : $" (гр. {cat.GroupLetter})";

                        CategoryWeightingProtocolModel item =
                            new CategoryWeightingProtocolModel
                            {
                                Age = ages,
                                Category = $"{cat.Name.Replace($"({ages})", String.Empty)}{weight}{group}",
                                CountOfPeople = people.Length,
                                TimeOfWeighting = entity.WeightingTimeRange,
                                JuryOneOnWeighing = jury1,
                                JuryTwoOnWeighing = jury2,
                                JuryThreeOnWeighing = jury3
                            };

                        item.People.AddRange(people);
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the athlete roster of one team as a list holding at most one model; an unknown
        /// team id yields an empty list. Sportsmen registered by all team members are flattened
        /// into one table.
        /// </summary>
        public static List<TeamSportsmenModel> GetTeamSportsmensModel(Guid teamId, string lang = "ru")
        {
            List<TeamSportsmenModel> result = new List<TeamSportsmenModel>();
            using (TournamentContext context = new TournamentContext())
            {
                // Sportsmen are reached through the team members who registered them, so both
                // levels are included.
                TeamEntity team = context.Teams.Include(t => t.TeamMembers)
                                         .Include(t => t.TeamMembers.Select(m => m.Sportsmen))
                                        .SingleOrDefault(t => t.Id == teamId);

                if (team != null)
                {
                    TeamSportsmenModel item = new TeamSportsmenModel
                    {
                        TeamMembers = team.TeamMembers.SelectMany(s => s.Sportsmen)
                        .OrderByDescending(t => t.Confirmed).ThenBy(t => t.ShortName).ThenBy(t => t.CurrentWeight).Select((p, i) =>
                            new TeamSportsmanModel
                            {
                                Number = i + 1,
                                Fio = p.FullName,
                                DateOfBirth = p.DateOfBirth.ToString("dd.MM.yyy"),
                                Weight = GlobalHelper.GetWeightString(p.CurrentWeight, true),
                                City = p.City,
                                Rang = p.Rang,
                                Team = team?.ShortName,
                                Coach = team.TeamMembers.FirstOrDefault(m => m.Id == p.CoachId)?.ShortName,
                                Confirmed = p.Confirmed ? "да" : String.Empty
                            }).ToList()
                    };

                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the list of one team's representatives, one row per member sorted by ShortName,
        /// with a "+" in each role column the member holds. The result holds at most one model; an
        /// unknown team gives an empty list.
        /// </summary>
        public static List<TeamRepresentitivesModel> GetTeamRepresentitivesModel(Guid teamId, string lang = "ru")
        {
            List<TeamRepresentitivesModel> result = new List<TeamRepresentitivesModel>();
            using (TournamentContext context = new TournamentContext())
            {
                // Statuses are included because the role columns test them in memory after the
                // query.
                TeamEntity team = context.Teams.Include(t => t.TeamMembers)
                                         .Include(t => t.TeamMembers.Select(m => m.Statuses))
                                        .SingleOrDefault(t => t.Id == teamId);

                if (team != null)
                {
                    TeamRepresentitivesModel item = new TeamRepresentitivesModel
                    {
                        Representitives = team.TeamMembers.OrderBy(p => p.ShortName).Select((p, i) =>
                            new TeamRepresentitiveModel
                            {
                                Number = i + 1,
                                Fio = p.ShortName,
                                City = p.City,
                                IsCoach = p.Statuses.Any(s => s.Status == MemberStatus.Coach) ? "+" : string.Empty,
                                IsJudge = p.Statuses.Any(s => s.Status == MemberStatus.Judge) ? "+" : string.Empty,
                                IsDoctor = p.Statuses.Any(s => s.Status == MemberStatus.Doctor) ? "+" : string.Empty,
                                IsPress = p.Statuses.Any(s => s.Status == MemberStatus.Reporter) ? "+" : string.Empty
                            }).ToList()
                    };

                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the results table for combat categories: one block per confirmed category with
        /// registrants, numbered from 1 in print order. Each block lists sportsmen with a confirmed
        /// combat assessment whose place is within placeLimit. The default Int32.MaxValue keeps
        /// everyone, while a limit of 3 keeps only places 1 to 3. An unknown tournament or
        /// structure gives an empty list.
        /// </summary>
        public static List<PlacesInCategoryModel> GetPlacesInCategoriesModels(Guid tournamentId, Guid structureId,
            int placeLimit = Int32.MaxValue, string lang = "ru")
        {
            List<PlacesInCategoryModel> result = new List<PlacesInCategoryModel>();
            using (TournamentContext context = new TournamentContext())
            {
                TournamentEntity entity = context.Tournaments.Include(t => t.TournamentCategorys)
                    .Include(t => t.TournamentCategorys.Select(c => c.People))
                    .Include(t => t.Teams)
                    .Include(t => t.Teams.Select(c => c.TeamMembers))
                    .SingleOrDefault(t => t.Id == tournamentId);

                if (entity != null)
                {
                    TournamentStructureEntity structure = null;
                    if (structureId != Guid.Empty)
                    {
                        structure = context.TournamentStructures.FirstOrDefault(s => s.Id == structureId);
                        if (structure == null)
                        {
                            return new List<PlacesInCategoryModel>();
                        }
                    }

                    Dictionary<Guid, TeamEntity> coaches = GetTeamCoaches(entity);
                    // Flat list of all members of all teams, used to find the coach's short name;
                    // the coaches map resolves the team.
                    List<TeamRepresentitiveEntity> teamMembers = entity.Teams.SelectMany(t => t.TeamMembers).ToList();

                    // counter numbers printed categories from 1 and advances only for categories
                    // added to the result.
                    int counter = 1;
                    // Unlike the weighing protocol, only categories marked Confirmed are reported.
                    IEnumerable<TournamentCategoryEntity> categorys = entity.TournamentCategorys.Where(c => c.Confirmed && c.People.Count > 0);
                    if (structure != null)
                    {
                        categorys = categorys.Where(c => c.MinAge >= structure.MinAge && c.MaxAge <= structure.MaxAge);
                    }

                    // This report orders by age, then weight, then gender descending, then group
                    // letter, which differs from the weighing protocol's gender-first order.
                    foreach (TournamentCategoryEntity cat in categorys.OrderBy(c => c.MaxAge).ThenBy(c => c.MaxWeight).ThenByDescending(c => (int) c.Gender).ThenBy(c => c.GroupLetter).ToList())
                    {
                        // Sorted by place, then more fights, then more wins, then name, so
                        // sportsmen sharing a place still come out in a fixed order; Order is the
                        // 1-based row after that sort.
                        PersonPlaceInCategoryModel[] people = cat.People
                            .Where(p => p.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.Combat && f.IsActive && f.Confirmed) && p.PlaceInCategory <= placeLimit)
                            .OrderBy(p => p.PlaceInCategory)
                            .ThenByDescending(p => p.Fights)
                            .ThenByDescending(p => p.Wins)
                            .ThenBy(p => p.FullName)
                            .Select((p, i) => new PersonPlaceInCategoryModel
                            {
                                Fio = p.FullName.Trim().Replace("\"", ""),
                                Place = p.PlaceAlfaNumeric,
                                Team = coaches.ContainsKey(p.CoachId) ? coaches[p.CoachId]?.ShortName?.Replace("\"", "'") : null,
                                Coach = GlobalHelper.CombineStrings(
                                    teamMembers.FirstOrDefault(t => t.Id == p.CoachId)?.ShortName?.Replace("\"", "'"),
                                    GlobalHelper.GetShortNameFromString(p.ExtraCoach?.Replace("\"", "")), ", "),
                                Rang = GlobalHelper.CombineStrings(p?.Rang?.Replace("\"", ""), p?.SubRang?.Replace("\"", ""), " / "),
                                Fights = p.Fights,
                                Wins = p.Wins,
                                Region = GlobalHelper.CombineStrings(p.City?.Replace("\"", "").ToUpper(), p.School?.Replace("\"", "").ToUpper(), "/"),
                                DateOfBirth = p.DateOfBirth.ToString("dd.MM.yyyy"),
                                Weight = GlobalHelper.GetWeightString(p.CurrentWeight, true),
                                Order = i + 1
                            }).ToArray();

                        // Plain age text, replaced by a birth-year range when the tournament
                        // counts age by year, as in the weighing protocol.
                        string ageRange = $"{cat.MinAge}-{cat.MaxAge}";
                        if (entity.YearBasedAge)
                        {
                            int minAge = entity.StartDate.Year - cat.MaxAge;
                            int maxAge = entity.StartDate.Year - cat.MinAge;
                            ageRange = $"{minAge}-{maxAge}";
                        }

                        // The group letter is passed only for subcategories; top-level categories
                        // get an empty letter.
                        string groupLetter = cat.ParentCategoryId is null ? String.Empty : cat.GroupLetter;
                        // Categories with AgeCategory 2 are named without the age range; all
                        // others get the range appended to the name before CompositeCategoryName
                        // adds weight and group.
                        string name = cat.AgeCategory == 2
                            ? GlobalHelper.CompositeCategoryName(cat.Name, cat.MinWeight, cat.MaxWeight, groupLetter, false, true, false, 0)
                            : GlobalHelper.CompositeCategoryName($"{cat.Name} {ageRange}", cat.MinWeight, cat.MaxWeight, groupLetter, false, true, false, 0);
                        // Round-robin categories get a marker appended to the header; other
                        // schemas get nothing.
                        string executionSchema = cat.ExecutionSchema == ExecutionSchema.RoundRobin ? "(круговая система)" : String.Empty;

                        PlacesInCategoryModel item =
                            new PlacesInCategoryModel
                            {
                                CategoryName = $"№ {counter}. {name} Участников: {cat.People.Count(p => p.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.Combat && f.IsActive && f.Confirmed))} {executionSchema}",
                                Order = counter
                            };
                        // Even an empty people array still yields a header block here, unlike the
                        // weighing protocol.
                        item.People.AddRange(people);

                        result.Add(item);
                        counter++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same results table as the combat version, but for pattern categories. It reads the
        /// pattern category set, the PatternIndividual assessment, PlaceInPatternCategory,
        /// PatternFights and PatternWins, and prints names without the middle name.
        /// </summary>
        public static List<PlacesInCategoryModel> GetPlacesInPatternCategoriesModels(Guid tournamentId, Guid structureId,
            int placeLimit = Int32.MaxValue, string lang = "ru")
        {
            List<PlacesInCategoryModel> result = new List<PlacesInCategoryModel>();
            using (TournamentContext context = new TournamentContext())
            {
                TournamentEntity entity = context.Tournaments.Include(t => t.TournamentPatternCategories)
                    .Include(t => t.TournamentPatternCategories.Select(c => c.People))
                    .Include(t => t.Teams)
                    .Include(t => t.Teams.Select(c => c.TeamMembers))
                    .SingleOrDefault(t => t.Id == tournamentId);

                if (entity != null)
                {
                    TournamentStructureEntity structure = null;
                    if (structureId != Guid.Empty)
                    {
                        structure = context.TournamentStructures.FirstOrDefault(s => s.Id == structureId);
                        if (structure == null)
                        {
                            return new List<PlacesInCategoryModel>();
                        }
                    }

                    Dictionary<Guid, TeamEntity> coaches = GetTeamCoaches(entity);
                    List<TeamRepresentitiveEntity> teamMembers = entity.Teams.SelectMany(t => t.TeamMembers).ToList();

                    int counter = 1;
                    IEnumerable<TournamentPatternCategoryEntity> categorys = entity.TournamentPatternCategories.Where(c => c.Confirmed && c.People.Count > 0);
                    if (structure != null)
                    {
                        categorys = categorys.Where(c => c.MinAge >= structure.MinAge && c.MaxAge <= structure.MaxAge);
                    }

                    // Pattern categories are ordered only by upper age and then gender descending;
                    // ties keep their loaded order.
                    foreach (TournamentPatternCategoryEntity cat in categorys.OrderBy(c => c.MaxAge).ThenByDescending(c => (int)c.Gender).ToList())
                    {
                        PersonPlaceInCategoryModel[] people = cat.People
                            .Where(p => p.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.PatternIndividual && f.IsActive && f.Confirmed) && p.PlaceInPatternCategory <= placeLimit)
                            .OrderBy(p => p.PlaceInPatternCategory)
                            .ThenByDescending(p => p.PatternFights)
                            .ThenByDescending(p => p.PatternWins)
                            .ThenBy(p => p.FullName)
                            .Select((p, i) => new PersonPlaceInCategoryModel
                            {
                                Fio = p.FullNameWithoutMiddleName.Trim().Replace("\"", ""),
                                Place = p.PatternPlaceAlfaNumeric,
                                Team = coaches.ContainsKey(p.CoachId) ? coaches[p.CoachId]?.ShortName?.Replace("\"", "'") : null,
                                Coach = GlobalHelper.CombineStrings(
                                    teamMembers.FirstOrDefault(t => t.Id == p.CoachId)?.ShortName?.Replace("\"", "'"),
                                    GlobalHelper.GetShortNameFromString(p.ExtraCoach?.Replace("\"", "")), ", "),
                                Rang = GlobalHelper.CombineStrings(p?.Rang?.Replace("\"", ""), p?.SubRang?.Replace("\"", ""), " / "),
                                Fights = p.PatternFights,
                                Wins = p.PatternWins,
                                Region = GlobalHelper.CombineStrings(p.City?.Replace("\"", "").ToUpper(), p.School?.Replace("\"", "").ToUpper(), "/"),
                                DateOfBirth = p.DateOfBirth.ToString("dd.MM.yyyy"),
                                Weight = GlobalHelper.GetWeightString(p.CurrentWeight, true),
                                Order = i + 1
                            }).ToArray();

                        string ageRange = $"{cat.MinAge}-{cat.MaxAge}";
                        if (entity.YearBasedAge)
                        {
                            int minAge = entity.StartDate.Year - cat.MaxAge;
                            int maxAge = entity.StartDate.Year - cat.MinAge;
                            ageRange = $"{minAge}-{maxAge}";
                        }

                        // The name is built by hand from name, a space, the age text, a colon and
                        // ExtraInfo, with no weight part.
                        string name = cat.Name + ' ' + ageRange + ": " + cat.ExtraInfo;
                        string executionSchema = cat.ExecutionSchema == ExecutionSchema.RoundRobin ? "(круговая система)" : String.Empty;

                        PlacesInCategoryModel item =
                            new PlacesInCategoryModel
                            {
                                CategoryName = $"№ {counter}. {name} Участников: {cat.People.Count(p => p.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.PatternIndividual && f.IsActive && f.Confirmed))} {executionSchema}",
                                Order = counter
                            };
                        item.People.AddRange(people);

                        result.Add(item);
                        counter++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the final protocol grouped by team. Every sportsman with a confirmed combat
        /// assessment in the selected categories becomes a row under his team, with category,
        /// place, fights and wins. It works in two passes: first a flat list in category print
        /// order, then a regrouping by team name. An unknown tournament or structure yields an
        /// empty list.
        /// </summary>
        public static List<TeamsFinalProtocolModel> GetTeamsFinalProtocolModels(Guid tournamentId, Guid structureId)
        {
            List<TeamsFinalProtocolModel> result = new List<TeamsFinalProtocolModel>();
            using (TournamentContext context = new TournamentContext())
            {
                TournamentEntity tournamentEntity = context.Tournaments.SingleOrDefault(t => t.Id == tournamentId);
                if (tournamentEntity == null)
                {
                    return result;
                }

                TournamentStructureEntity structure = null;
                if (structureId != Guid.Empty)
                {
                    structure = context.TournamentStructures.FirstOrDefault(s => s.Id == structureId);
                    if (structure == null)
                    {
                        return result;
                    }
                }

                List<TournamentPeopleModel> people = new List<TournamentPeopleModel>();
                // Queried directly rather than through the tournament so the structure filter and
                // ordering run in the database; coaches are included because team, region and
                // coach cells read through them.
                IQueryable<TournamentCategoryEntity> categories = context.TournamentCategories
                    .Include(c => c.People)
                    .Include(c => c.People.Select(cc => cc.Coach))
                    .Where(c => c.TournamentId == tournamentId && c.People.Count > 0);
                if (structure != null)
                {
                    categories = categories.Where(c => c.MinAge >= structure.MinAge && c.MaxAge <= structure.MaxAge);
                }

                // Same order as the weighing protocol. The array also serves as the lookup table
                // for each sportsman's category display name.
                TournamentCategoryEntity[] cats = categories.OrderByDescending(r => (int)r.Gender).ThenBy(r => r.MaxAge).ThenBy(r => r.MaxWeight).ThenBy(r => r.Name).ThenBy(r => r.GroupNumber).ToArray();
                // counter runs across all categories, so Number records the position in
                // category-then-place order and later keeps that order inside each team.
                int counter = 0;
                foreach (var cat in cats)
                {
                    foreach (SportsmanEntity sporsman in cat.People.Where(s => s.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.Combat && f.IsActive && f.Confirmed)).OrderBy(s => s.PlaceInCategory))
                    {
                        // Leading dots and surrounding spaces are removed from the last name on
                        // the loaded entity itself before it is printed.
                        sporsman.LastName = sporsman.LastName.TrimStart(new[] { '.' }).Trim();
                        people.Add(new TournamentPeopleModel
                        {
                            Number = counter + 1,
                            DisplayName = $"{sporsman.LastName?.Replace("\"", "")} {sporsman.FirstName?.Replace("\"", "")}".Trim().Replace("\"", ""),
                            FirstName = sporsman.FirstName?.Replace("\"", ""),
                            LastName = sporsman.LastName?.Replace("\"", ""),
                            Region = GlobalHelper.CombineStrings(sporsman.City?.Replace("\"", ""), sporsman.School?.Replace("\"", ""), "/"),
                            Coach = GlobalHelper.CombineStrings(sporsman.Coach?.ShortName?.Replace("\"", ""), GlobalHelper.GetShortNameFromString(sporsman.ExtraCoach?.Replace("\"", "")), ", "),
                            DateOfBirth = sporsman.DateOfBirth.ToString("dd.MM.yyyy"),
                            Weight = GlobalHelper.GetWeightString(sporsman.CurrentWeight, true),
                            Category = TournamentCategoryConverter.ToClient(cats.FirstOrDefault(c => c.Id == sporsman.TournamentCategoryId))?.DisplayName(tournamentEntity.YearBasedAge, tournamentEntity.StartDate.Year),
                            Team = sporsman.Coach?.Team?.ShortName?.Replace("\"", ""),
                            Rang = GlobalHelper.CombineStrings(sporsman?.Rang?.Replace("\"", ""), sporsman?.SubRang?.Replace("\"", ""), " / "),
                            Fights = sporsman.Fights,
                            Wins = sporsman.Wins,
                            Place = sporsman.PlaceAlfaNumeric?.Replace("\"", "")
                        });
                        counter++;
                    }
                }

                // team holds the current group's name; itemCounter numbers rows within that group.
                string team = String.Empty;
                int itemCounter = 0;

                // Sorting by team then Number makes each team's rows contiguous and keeps the
                // category-then-place order inside a team.
                foreach (TournamentPeopleModel model in people.OrderBy(m => m.Team).ThenBy(m => m.Number))
                {
                    TeamsFinalProtocolModel curTeam;
                    // The comparison ignores letter case, so names differing only in case fall
                    // into one group. Starting a group resets the row number.
                    if (model.Team?.ToLower() != team?.ToLower())
                    {
                        team = model.Team;
                        curTeam = new TeamsFinalProtocolModel()
                        {
                            Team = team
                        };
                        result.Add(curTeam);
                        itemCounter = 0;
                    }
                    else
                    {
                        // Within a run of the same team the group is looked up again by exact name
                        // in the result list.
                        curTeam = result.FirstOrDefault(t => t.Team == team);
                    }

                    // Order starts at 1 for the first row of each team.
                    itemCounter++;
                    curTeam.People.Add(new PersonTournamentPlaceModel()
                    {
                        Order = itemCounter,
                        Fio = model.DisplayName,
                        DateOfBirth = model.DateOfBirth,
                        Region = model.Region,
                        Weight = model.Weight,
                        Coach = model.Coach,
                        Category = model.Category,
                        Rang = model.Rang,
                        Fights = model.Fights,
                        Wins = model.Wins,
                        Place = model.Place
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the signature block for a tournament's reports: the main judge and chief
        /// secretary with city and extra info, plus signature and stamp images and display flags
        /// taken from the tournament. An unknown tournament gives an empty model.
        /// </summary>
        public static ReportSignsModel GetReportSignModel(Guid tournamentId, string lang = "ru")
        {
            using (TournamentContext context = new TournamentContext())
            {
                TournamentEntity entity = context.Tournaments.Include(t => t.Staff).SingleOrDefault(t => t.Id == tournamentId);
                if (entity != null)
                {
                    // Judge titles belong to the tournament; the title whose Order equals a
                    // SpecialRole value marks that role.
                    List<JudgeTitleEntity> titles = context.JudgeTitles.Where(t => t.TournamentId == tournamentId).ToList();
                    Guid mainJudgeId = titles.FirstOrDefault(t => t.Order == (int)SpecialRole.Main)?.Id ?? Guid.Empty;
                    Guid chiefSecretaryId = titles.FirstOrDefault(t => t.Order == (int)SpecialRole.Sec)?.Id ?? Guid.Empty;

                    // A staff member holds a role when its Roles contain the title id as text; the
                    // first such member is used.
                    TournamentStaffEntity judge = entity.Staff.FirstOrDefault(c => c.Roles.Contains(mainJudgeId.ToString()));
                    TournamentStaffEntity secretary = entity.Staff.FirstOrDefault(c => c.Roles.Contains(chiefSecretaryId.ToString()));

                    return new ReportSignsModel()
                    {
                        Judge1Fio = judge?.ShortName.Replace("\"", ""),
                        Judge1Info = judge?.City + ", " + judge?.ExtraInfo,
                        Judge1Title = "гл. судья",
                        Judge1Signature = entity.JudgeSignature,
                        Judge2Title = "гл. секретарь",
                        Judge2Fio = secretary?.ShortName.Replace("\"", ""),
                        Judge2Info = secretary?.City + ", " + secretary?.ExtraInfo,
                        Judge2Signature = entity.SecretarySignature,
                        Stamp = entity.Stamp,
                        DisplaySignaturesAndStamp = entity.SignaturesAndStampsAreAvailable,
                        StampOverSignatureOfSecretary = entity.StampOverSecretarySignature
                    };
                }

                return new ReportSignsModel();
            }
        }

        /// <summary>
        /// Flat list of combat participants of a tournament in category order and then place.
        /// Region and coach come from the registering team member rather than from the sportsman's
        /// own city and extra coach.
        /// </summary>
        public static IEnumerable<TournamentPeopleModel> GetTournamentPeople(Guid id, string lang = "ru")
        {
            using (var context = new TournamentContext())
            {
                TournamentEntity tournament = context.Tournaments.SingleOrDefault(t => t.Id == id);

                List<TournamentPeopleModel> result = new List<TournamentPeopleModel>();
                // Unlike GetTeamsFinalProtocolModels there is no structure filter; every category
                // of the tournament with registrants is read.
                var cats = context.TournamentCategories
                    .Include(c => c.People)
                    .Include(c => c.People.Select(cc => cc.Coach))
                    .Where(c => c.TournamentId == id && c.People.Count > 0)
                    .OrderByDescending(r => (int)r.Gender).ThenBy(r => r.MaxAge).ThenBy(r => r.MaxWeight).ThenBy(r => r.Name).ThenBy(r => r.GroupNumber)
                    .ToArray();

                // Number is a running 1-based count across all categories.
                int counter = 0;
                foreach (var cat in cats)
                {
                    foreach (SportsmanEntity sporsman in cat.People.Where(s => s.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.Combat && f.IsActive && f.Confirmed)).OrderBy(s => s.PlaceInCategory))
                    {
                        sporsman.LastName = sporsman.LastName.TrimStart(new[] { '.' }).Trim();
                        result.Add(new TournamentPeopleModel
                        {
                            Number = counter + 1,
                            DisplayName = $"{sporsman.LastName} {sporsman.FirstName}".Trim().Replace("\"", ""),
                            FirstName = sporsman.FirstName,
                            LastName = sporsman.LastName,
                            Region = sporsman.Coach?.City?.Replace("\"", ""),
                            Coach = sporsman.Coach?.ShortName?.Replace("\"", ""),
                            DateOfBirth = sporsman.DateOfBirth.ToString("dd.MM.yyyy"),
                            Weight = GlobalHelper.GetWeightString(sporsman.CurrentWeight, true),
                            Category = TournamentCategoryConverter.ToClient(cats.FirstOrDefault(c => c.Id == sporsman.TournamentCategoryId))?.DisplayName(tournament.YearBasedAge, tournament.StartDate.Year),
                            Team = sporsman.Coach?.Team?.ShortName?.Replace("\"", ""),
                            Fights = sporsman.Fights,
                            Wins = sporsman.Wins,
                            Place = sporsman.PlaceAlfaNumeric
                        });
                        counter++;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Pairs a team with the sportsmen that count for the medal table, filled by the database
        /// projection below.
        /// </summary>
        private class TeamData
        {
            public TeamEntity Team { get; set; }
            /// <summary>
            /// Sportsmen of all the team's members after the age and assessment filter.
            /// </summary>
            public IEnumerable<SportsmanEntity> FilteredSportsmen { get; set; }
        }

        /// <summary>
        /// Builds the team medal table. For each team it counts golds, silvers and bronzes among
        /// its counted sportsmen, weights them by the given factors into Rank, then sorts and
        /// numbers the teams. With factors 3/2/1, a team with 2 golds, 1 silver and 3 bronzes gets
        /// Rank 2*3+1*2+3*1 = 11 and Total 6. An unknown tournament or structure, or any exception,
        /// returns an empty list.
        /// </summary>
        public static List<TournamentTeamResult> GetTournamentTeamsResults(Guid id, Guid structureId, int goldFactor, int silverFactor, int bronzeFactor, string lang = "ru")
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    TournamentEntity tournament = context.Tournaments.FirstOrDefault(t => t.Id == id);
                    if (tournament == null)
                    {
                        return new List<TournamentTeamResult>();
                    }

                    List<TeamData> teams;
                    if (structureId != Guid.Empty)
                    {
                        var structure = context.TournamentStructures.FirstOrDefault(s => s.Id == structureId);
                        if (structure == null)
                        {
                            return new List<TournamentTeamResult>();
                        }
                        // The whole filter is translated into one database query, with tournament
                        // and structure values captured into it as parameters.
                        teams = context.Teams.Where(t => t.TournamentId == id).Select(team => new TeamData
                        {
                            Team = team,
                            FilteredSportsmen = team.TeamMembers.SelectMany(tm => tm.Sportsmen.Where(s =>
                                    (tournament.YearBasedAge
                                        ? (tournament.StartDate.Year - s.DateOfBirth.Year) >= structure.MinAge && (tournament.StartDate.Year - s.DateOfBirth.Year) <= structure.MaxAge
                                        : DbFunctions.AddYears(s.DateOfBirth, structure.MinAge) <= tournament.StartDate && DbFunctions.AddYears(s.DateOfBirth, structure.MaxAge + 1) > tournament.StartDate)
                                && s.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.IsActive && a.Confirmed) != null))
                        }).ToList();
                    }
                    else
                    {
                        // Without a structure only the assessment filter applies.
                        teams = context.Teams.Where(t => t.TournamentId == id).Select(team => new TeamData
                        {
                            Team = team,
                            FilteredSportsmen = team.TeamMembers.SelectMany(tm => tm.Sportsmen.Where(s =>
                                    s.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.IsActive && a.Confirmed) != null))
                        }).ToList();
                    }

                    var result = new List<TournamentTeamResult>();
                    foreach (var t in teams)
                    {
                        // Each Count below enumerates the already materialised collection; places
                        // outside 1–3 are not counted.
                        var sportsmen = t.FilteredSportsmen;
                        result.Add(new TournamentTeamResult
                        {
                            TeamName = t.Team.ShortName,
                            FirstPlaces = sportsmen.Count(c => c.PlaceInCategory == 1),
                            SecondPlaces = sportsmen.Count(c => c.PlaceInCategory == 2),
                            ThirdPlaces = sportsmen.Count(c => c.PlaceInCategory == 3),
                            Total = sportsmen.Count(c => c.PlaceInCategory == 3 || c.PlaceInCategory == 2 || c.PlaceInCategory == 1),
                            Rank = sportsmen.Count(c => c.PlaceInCategory == 1) * goldFactor + sportsmen.Count(c => c.PlaceInCategory == 2) * silverFactor + sportsmen.Count(c => c.PlaceInCategory == 3) * bronzeFactor
                        });
                    }

                    // Ties on Rank are broken by more golds, then silvers, then bronzes; teams
                    // still equal keep their previous relative order.
                    result = result.OrderByDescending(r => r.Rank).ThenByDescending(r => r.FirstPlaces).ThenByDescending(r => r.SecondPlaces).ThenByDescending(r => r.ThirdPlaces).ToList();
                    // Places are consecutive 1..n after sorting, so tied teams still get different
                    // places.
                    for (int i = 0; i < result.Count; i++)
                    {
                        result[i].Place = i + 1;
                    }

                    return result;
                }
                catch (Exception)
                {
                    // Any failure in loading or counting ends in an empty table, which looks the
                    // same as a tournament with no teams.
                    return new List<TournamentTeamResult>();
                }
            }
        }

        /// <summary>
        /// Same medal table per team member instead of per team. Each member of a team in the
        /// tournament gets a row with name and team name, counting the sportsmen registered by that
        /// member, with the same factors, sorting and error handling.
        /// </summary>
        public static List<TournamentCoactRating> GetTournamentCoachesRating(Guid id, Guid structureId, int goldFactor, int silverFactor, int bronzeFactor, string lang = "ru")
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    var tournament = context.Tournaments.FirstOrDefault(t => t.Id == id);
                    if (tournament == null)
                    {
                        return new List<TournamentCoactRating>();
                    }

                    List<CoachData> coaches;
                    if (structureId != Guid.Empty)
                    {
                        var structure = context.TournamentStructures.FirstOrDefault(s => s.Id == structureId);
                        if (structure == null)
                        {
                            return new List<TournamentCoactRating>();
                        }
                        // With a structure, the same age and combat-assessment filter as in the
                        // team table applies to the member's sportsmen.
                        coaches = context.TeamRepresentitives.Where(tr => tr.Team.TournamentId == id).Select(coach => new CoachData
                        {
                            Coach = coach,
                            Team = coach.Team,
                            FilteredSportsmen = coach.Sportsmen.Where(s =>
                                    (tournament.YearBasedAge
                                        ? (tournament.StartDate.Year - s.DateOfBirth.Year) >= structure.MinAge && (tournament.StartDate.Year - s.DateOfBirth.Year) <= structure.MaxAge
                                        : DbFunctions.AddYears(s.DateOfBirth, structure.MinAge) <= tournament.StartDate && DbFunctions.AddYears(s.DateOfBirth, structure.MaxAge + 1) > tournament.StartDate)
                                && s.TournamentFormatAssessments.FirstOrDefault(a => a.FormatAssessment == FormatAssessment.Combat && a.IsActive && a.Confirmed) != null)
                        }).ToList();
                    }
                    else
                    {
                        // Without a structure every sportsman of the member is counted, with no
                        // assessment filter, unlike the team table.
                        coaches = context.TeamRepresentitives.Where(tr => tr.Team.TournamentId == id).Select(coach => new CoachData
                        {
                            Coach = coach,
                            Team = coach.Team,
                            FilteredSportsmen = coach.Sportsmen
                        }).ToList();
                    }

                    var result = new List<TournamentCoactRating>();
                    foreach (var t in coaches)
                    {
                        var sportsmen = t.FilteredSportsmen;
                        result.Add(new TournamentCoactRating
                        {
                            Fio = t.Coach.ShortName,
                            TeamName = t.Team.ShortName,
                            FirstPlaces = sportsmen.Count(c => c.PlaceInCategory == 1),
                            SecondPlaces = sportsmen.Count(c => c.PlaceInCategory == 2),
                            ThirdPlaces = sportsmen.Count(c => c.PlaceInCategory == 3),
                            Total = sportsmen.Count(c => c.PlaceInCategory == 3 || c.PlaceInCategory == 2 || c.PlaceInCategory == 1),
                            Rank = sportsmen.Count(c => c.PlaceInCategory == 1) * goldFactor + sportsmen.Count(c => c.PlaceInCategory == 2) * silverFactor + sportsmen.Count(c => c.PlaceInCategory == 3) * bronzeFactor
                        });
                    }

                    // Same tie-breaking and consecutive numbering as the team table.
                    result = result.OrderByDescending(r => r.Rank).ThenByDescending(r => r.FirstPlaces).ThenByDescending(r => r.SecondPlaces).ThenByDescending(r => r.ThirdPlaces).ToList();
                    for (int i = 0; i < result.Count; i++)
                    {
                        result[i].Place = i + 1;
                    }

                    return result;
                }
                catch (Exception)
                {
                    return new List<TournamentCoactRating>();
                }
            }
        }
        /// <summary>
        /// Pairs a team member with its team and the sportsmen that count for the coach rating.
        /// </summary>
        private class CoachData
        {
            public TeamRepresentitiveEntity Coach { get; set; }
            public TeamEntity Team { get; set; }
            public IEnumerable<SportsmanEntity> FilteredSportsmen { get; set; }
        }

        /// <summary>
        /// Returns the staff list of a tournament as client models through TournamentConverter,
        /// with judge titles included for the conversion. An unknown tournament gives null, not an
        /// empty sequence; structureId and lang are not read.
        /// </summary>
        public static IEnumerable<TournamentStaff> GetTournamentStaff(Guid tournamentId, Guid structureId, string lang = "ru")
        {
            using (TournamentContext context = new TournamentContext())
            {
                TournamentEntity entity = context.Tournaments.Include(t => t.Staff).Include(t => t.JudgeTitles)
                    .SingleOrDefault(t => t.Id == tournamentId);

                if (entity != null)
                {
                    return TournamentConverter.ToClient(entity)?.Staff;
                }

                return null;
            }
        }

        /// <summary>
        /// Picks up to three staff members marked IsOnWeighing, in the order Staff enumerates them,
        /// and returns their short names. Missing slots stay empty strings and further members are
        /// ignored, so with two such members jury3 is empty.
        /// </summary>
        private static void GetJuryOnWeighting(TournamentEntity entity, out string jury1, out string jury2, out string jury3)
        {
            string[] strings = entity.Staff.Where(s => s.IsOnWeighing).Select(s => GlobalHelper.GetShortName(s.FirstName, s.MiddleName, s.LastName)).ToArray();
            jury1 = string.Empty;
            jury2 = string.Empty;
            jury3 = string.Empty;

            // Slot i is filled only when at least i+1 names exist.
            for (int i = 0; i < 3; i++)
            {
                if (strings.Length >= i + 1)
                {
                    if (i == 0)
                    {
                        jury1 = strings[i];
                    }

                    if (i == 1)
                    {
                        jury2 = strings[i];
                    }

                    if (i == 2)
                    {
                        jury3 = strings[i];
                    }
                }
            }
        }

        /// <summary>
        /// Maps each team member id to the team that member belongs to. When the same id appears
        /// under more than one team, the first team encountered keeps it. lang is not read.
        /// </summary>
        private static Dictionary<Guid, TeamEntity> GetTeamCoaches(TournamentEntity entity, string lang = "ru")
        {
            Dictionary<Guid, TeamEntity> coaches = new Dictionary<Guid, TeamEntity>();
            foreach (TeamEntity team in entity.Teams.ToList())
            {
                foreach (TeamRepresentitiveEntity coach in team.TeamMembers)
                {
                    if (!coaches.ContainsKey(coach.Id))
                    {
                        coaches.Add(coach.Id, team);
                    }
                }
            }
            return coaches;
        }
    }
}
