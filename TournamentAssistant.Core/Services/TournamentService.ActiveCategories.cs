/*
 * Prepares tournament categories for display and stores continuous athlete numbers. Both Get
 * methods work on entities the caller has already loaded. They drop people without an active,
 * confirmed assessment and skip categories left empty. The rest are converted to client models,
 * and each person's age, team and coach are filled from the tournament and its teams. These values
 * are then copied, matched by Id, onto bracket entries or onto the athletes of each table round.
 * The removals change the passed entity collections in memory, and neither method calls
 * SaveChanges.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.Results;

namespace TournamentAssistant.Core.Services
{
    public partial class TournamentService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Writes each dictionary value into the ContiniousNumber of the athlete whose Id is its
        /// key, with one SaveChanges; keys with no matching athlete are skipped, and the input
        /// dictionary is returned unchanged.
        /// </summary>
        public static Dictionary<Guid, int> SetContiniousAthleteNumbers(Dictionary<Guid, int> athleteNumbers)
        {
            using (var context = new TournamentContext())
            {
                var guids = athleteNumbers.Keys.ToList();
                // The key list goes into Contains so the Id filter runs as a single query rather
                // than one per athlete.
                var athletes = context.Sportsmen.Where(s => guids.Contains(s.Id));
                foreach (var athlete in athletes)
                {
                    context.Sportsmen.Attach(athlete);
                    athlete.ContiniousNumber = athleteNumbers[athlete.Id];
                }
                context.SaveChanges();
            }

            return athleteNumbers;
        }

        private static IEnumerable<TournamentCategory> GetActiveCategories(Guid id, TournamentContext context, TournamentCategoryEntity[] entities)
        {
            // The tournament supplies the start date and age rule; if no tournament has this id it
            // is null, and age calculation throws once any category still has people.
            var tournament = context.Tournaments.SingleOrDefault(t => t.Id == id);

            foreach (var category in entities)
            {
                // ToList snapshots the people to remove so category.People can be changed without
                // breaking the enumeration; a person stays only with at least one assessment that
                // is both active and confirmed.
                foreach (var person in category.People.Where(p => !p.TournamentFormatAssessments.Any(f => f.IsActive && f.Confirmed)).ToList())
                {
                    var toDelete = category.People.FirstOrDefault(s => s.Id == person.Id);
                    if (toDelete != null) category.People.Remove(toDelete);
                }
            }

            // Categories emptied by the filter are left out before conversion, so the result can
            // be shorter than entities.
            var categories = Array.ConvertAll(entities.Where(c => c.People.Count > 0).ToArray(), TournamentCategoryConverter.ToExtendedClient);
            // Teams with their members are read once here and then searched in memory for every
            // person below.
            var teams = context.Teams.Where(t => t.TournamentId == id).Include(t => t.TeamMembers).ToArray();

            foreach (var cat in categories)
            {
                foreach (var sportsman in cat.People)
                {
                    sportsman.Age = Helpers.GlobalHelper.CalculateAge(sportsman.DateOfBirth, tournament.StartDate, tournament.YearBasedAge);
                    // A person's team is the first team with a member whose Id equals the person's
                    // CoachId; with no match, TeamName and Coach stay null.
                    sportsman.TeamName = teams.FirstOrDefault(c => c.TeamMembers.Any(m => m.Id == sportsman.CoachId))?.ShortName;
                    sportsman.Coach = teams.SelectMany(t => t.TeamMembers.Where(m => m.Id == sportsman.CoachId)).Select(t => t.FullName).FirstOrDefault();
                }

                foreach (var sportsman in cat.BracketsInfo.SportsmenInfo)
                {
                    // Bracket entries are matched to people by Id; an entry with no match keeps
                    // its own fields, and its Team becomes null because the coach lookup needs sp.
                    var sp = cat.People.FirstOrDefault(s => s.Id == sportsman.Id);

                    if (sp != null)
                    {
                        sportsman.Age = sp.Age.ToString();
                        sportsman.Place = sp.PlaceInCategory;
                        sportsman.Rang = sp.Rang;
                        sportsman.Coach = sp.Coach;
                        sportsman.ManualSortition = sp.ManualSortition;
                        sportsman.ContinuousNumber = sp.ContiniousNumber;
                    }

                    // Double quotes in the team short name are turned into apostrophes.
                    sportsman.Team = teams.FirstOrDefault(t => t.TeamMembers.Any(m => sp != null && m.Id == sp.CoachId))?.ShortName?.Replace("\"", "'");
                }
            }

            return categories;
        }
        /// <summary>
        /// Uses the same filtering and enrichment as GetActiveCategories, and also copies SubRang
        /// and PlaceInPatternCategory.
        /// </summary>
        private static IEnumerable<PatternCategory> GetActivePatternCategories(Guid id, TournamentContext context, TournamentPatternCategoryEntity[] entities)
        {
            var tournament = context.Tournaments.SingleOrDefault(t => t.Id == id);

            foreach (var category in entities)
            {
                foreach (var person in category.People.Where(p => !p.TournamentFormatAssessments.Any(f => f.IsActive && f.Confirmed)).ToList())
                {
                    var toDelete = category.People.FirstOrDefault(s => s.Id == person.Id);
                    if (toDelete != null) category.People.Remove(toDelete);
                }
            }

            var categories = Array.ConvertAll(entities.Where(c => c.People.Count > 0).ToArray(), TournamentPatternCategoryConverter.ToExtendedClient);
            var teams = context.Teams.Where(t => t.TournamentId == id).Include(t => t.TeamMembers).ToArray();

            foreach (var cat in categories)
            {
                foreach (var sportsman in cat.People)
                {
                    sportsman.Age = Helpers.GlobalHelper.CalculateAge(sportsman.DateOfBirth, tournament.StartDate, tournament.YearBasedAge);
                    sportsman.TeamName = teams.FirstOrDefault(c => c.TeamMembers.Any(m => m.Id == sportsman.CoachId))?.ShortName;
                    sportsman.Coach = teams.SelectMany(t => t.TeamMembers.Where(m => m.Id == sportsman.CoachId)).Select(t => t.FullName).FirstOrDefault();
                }

                // Bracket-run categories copy onto BracketsInfo entries; any other category copies
                // onto each round's athletes in TableFormatInfo, so an athlete present in several
                // rounds is updated in each.
                if (cat.IsBracketsExecutionType)
                {
                    foreach (var sportsman in cat.BracketsInfo.SportsmenInfo)
                    {
                        var sp = cat.People.FirstOrDefault(s => s.Id == sportsman.Id);

                        if (sp != null)
                        {
                            sportsman.Age = sp.Age.ToString();
                            sportsman.PlaceInPatternCategory = sp.PlaceInPatternCategory;
                            sportsman.Rang = sp.Rang;
                            sportsman.SubRang = sp.SubRang;
                            sportsman.Coach = sp.Coach;
                            sportsman.ManualSortition = sp.ManualSortition;
                            sportsman.ContinuousNumber = sp.ContiniousNumber;
                        }

                        sportsman.Team = teams.FirstOrDefault(t => t.TeamMembers.Any(m => sp != null && m.Id == sp.CoachId))?.ShortName?.Replace("\"", "'");
                    }
                }
                else
                {
                    foreach (var round in cat.TableFormatInfo.Rounds)
                    {
                        foreach (var sportsman in round.Athletes)
                        {
                            var sp = cat.People.FirstOrDefault(s => s.Id == sportsman.Id);

                            if (sp != null)
                            {
                                sportsman.Age = sp.Age.ToString();
                                sportsman.PlaceInPatternCategory = sp.PlaceInPatternCategory;
                                sportsman.Rang = sp.Rang;
                                sportsman.SubRang = sp.SubRang;
                                sportsman.Coach = sp.Coach;
                                sportsman.ManualSortition = sp.ManualSortition;
                                sportsman.ContinuousNumber = sp.ContiniousNumber;
                            }

                            sportsman.Team = teams.FirstOrDefault(t => t.TeamMembers.Any(m => sp != null && m.Id == sp.CoachId))?.ShortName?.Replace("\"", "'");
                        }
                    }
                }
            }

            return categories;
        }
    }
}
