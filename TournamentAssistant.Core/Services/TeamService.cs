/*
 * Loads a tournament's teams with their members, the members' sportsmen and assessments, and
 * member statuses, then converts them to client models. All three overloads run the same
 * eager-loaded query, sorted by short name descending. Two of them then prune the loaded graph in
 * memory: first sportsmen that fail a filter, then members left with no sportsmen, then teams left
 * with no members. Each call opens and disposes its own context.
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

using TournamentAssistant.Core.Helpers;

namespace TournamentAssistant.Core.Services {
    public class TeamService {

        /// <summary>
        /// Returns every team of the tournament, including teams with no members.
        /// </summary>
        public static IEnumerable<TournamentAssistant.Core.Models.Team> GetTournamentTeams(Guid id)
        {
            using (var context = new TournamentContext()) {
                // ConvertAll runs ToClient inside the using block, so the context is still open
                // while the included navigation properties are read.
                return Array.ConvertAll(context.Teams
                                       .Where(t => t.TournamentId == id)
                                       .Include(t => t.TeamMembers.Select(tm => tm.Sportsmen.Select(s => s.TournamentFormatAssessments)))
                                       .Include(t => t.TeamMembers.Select(m => m.Statuses))
                                       .OrderByDescending(t => t.ShortName)
                                       .ToArray(),
                                    TeamConverter.ToClient);

            }

        }

        /// <summary>
        /// We need to filter out any sportsmen on teams that are not in this format.
        /// then we need to return the team
        /// </summary>

        public static IEnumerable<TournamentAssistant.Core.Models.Team> GetTournamentTeams(Guid id, FormatAssessment format)
        {
            using (var context = new TournamentContext()) {
                var entTeams = context.Teams
                        .Where(t => t.TournamentId == id)
                        .Include(t => t.TeamMembers.Select(tm => tm.Sportsmen.Select(s => s.TournamentFormatAssessments)))
                        .Include(t => t.TeamMembers.Select(m => m.Statuses))
                        .OrderByDescending(t => t.ShortName)
                        .ToArray();


                foreach (var team in entTeams) {
                    foreach (var rep in team.TeamMembers) {
                        // A sportsman stays only if at least one assessment matches the format and
                        // is both active and confirmed; a matching assessment that is inactive or
                        // unconfirmed does not count.
                        var filteredSportsmen = rep.Sportsmen.Where(s =>
                                s.TournamentFormatAssessments.Any(a => a.FormatAssessment == format && a.IsActive == true && a.Confirmed == true)).ToList();
                        // The navigation collection is replaced on loaded entities, but the
                        // context is disposed without saving, so this only shapes the returned
                        // data.
                        rep.Sportsmen = filteredSportsmen;
                    }

                    //now filter out any team members that don't have sportsmen
                    team.TeamMembers = team.TeamMembers.Where(tm => tm.Sportsmen.Any()).ToList();
                }


                // Teams whose members were all pruned are dropped, so a team with no matching
                // sportsmen is absent rather than empty.
                return Array.ConvertAll(entTeams.Where(t => t.TeamMembers.Any()).ToArray(), TeamConverter.ToClient);

            }

        }


        public static IEnumerable<TournamentAssistant.Core.Models.Team> GetTournamentTeams(Guid id, Guid structureId)
        {
            using (var context = new TournamentContext()) {
                var entTeams = context.Teams
                        .Where(t => t.TournamentId == id)
                    .Include(t => t.TeamMembers.Select(tm => tm.Sportsmen.Select(s => s.TournamentFormatAssessments)))
                        .Include(t => t.TeamMembers.Select(m => m.Statuses))
                    .OrderByDescending(t => t.ShortName)
                    .ToList();
                // Guid.Empty skips all filtering and returns every team. A non-empty id naming no
                // tournament or structure returns an empty sequence.
                if (structureId != Guid.Empty) {
                    //now get structure chosen
                    var tourn = context.Tournaments.FirstOrDefault(t => t.Id == id);
                    if (tourn == null) {
                        return Enumerable.Empty<TournamentAssistant.Core.Models.Team>();
                    }
                    var struc = context.TournamentStructures.FirstOrDefault(s => s.Id == structureId);
                    if (struc == null) {
                        return Enumerable.Empty<TournamentAssistant.Core.Models.Team>();
                    }
                    foreach (var team in entTeams) {
                        foreach (var rep in team.TeamMembers) {
                            var filteredSportsmen = rep.Sportsmen.Where(s =>
                            {
                                // Age is measured at the tournament start date, using its
                                // YearBasedAge setting, and both bounds are inclusive; with MinAge
                                // 10 and MaxAge 12, ages 10, 11 and 12 are kept.
                                var age = GlobalHelper.CalculateAge(s.DateOfBirth, tourn.StartDate, tourn.YearBasedAge);
                                return age >= struc.MinAge && age <= struc.MaxAge;
                            }).ToList();
                            rep.Sportsmen = filteredSportsmen;
                        }

                        //now filter out any team members that don't have sportsmen
                        team.TeamMembers = team.TeamMembers.Where(tm => tm.Sportsmen.Any()).ToList();
                    }

                    entTeams = entTeams.Where(t => t.TeamMembers.Any()).ToList();

                }

                // Select is deferred, so ToClient runs each time the caller enumerates the result,
                // after this context has been disposed.
                return entTeams.Select(TeamConverter.ToClient);

            }

        }



    }
}
