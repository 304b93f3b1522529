/*
 * Creates, updates and deletes a tournament's staff, judge titles, structures, termination
 * reasons, teams, team members and sportsmen, and reads back its categories and sportsmen. Each
 * static method opens and disposes its own TournamentContext. The add-or-update methods share one
 * pattern: an empty Id means insert, so a fresh Guid is assigned and the converted entity is added
 * to the parent tournament's loaded collection; otherwise the existing row is loaded and its
 * fields are overwritten. After SaveChanges the row is read again by that Id and copied into a new
 * client model. Deleting anything that holds sportsmen first unconfirms each affected category and
 * clears its draw, so the removal and the reset are committed by the same SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using Omu.ValueInjecter;
using TournamentAssistant.Core.Context;

namespace TournamentAssistant.Core.Services
{
    public partial class TournamentService
    {
        /// <summary>
        /// Inserts or updates a staff member of the given tournament and returns a fresh model read
        /// back from the database, with its roles resolved into that tournament's judge titles.
        /// </summary>
        public static Models.TournamentStaff AddUpdateJury(Models.TournamentStaff model, Guid tournamentId)
        {
            using (var ctx = new TournamentContext())
            {
                // newId is the key for the read-back after saving: a new Guid on insert, or the
                // model's own Id on update.
                var newId = Guid.NewGuid();

                if (model.Id == Guid.Empty)
                {
                    // The read-back below looks up newId, so an insert is found again only if the
                    // converted entity keeps the Id assigned here.
                    model.Id = newId;
                    var tournament = ctx.Tournaments.Include(t => t.Staff).SingleOrDefault(t => t.Id == tournamentId);
                    // If no tournament has this Id, nothing is added, SaveChanges writes nothing,
                    // the read-back finds no row and a blank model is returned.
                    if (tournament != null)
                    {
                        var staff = TournamentStaffConverter.ToServer(model);
                        tournament.Staff.Add(staff);
                    }
                }
                else
                {
                    newId = model.Id;
                    // If the Id matches no row, no field is changed and the method also ends up
                    // returning a blank model.
                    var staff = ctx.TournamentStaff.Where(t => t.Id == model.Id).SingleOrDefault();
                    if (staff != null)
                    {
                        ctx.TournamentStaff.Attach(staff);
                        staff.FirstName = model.FirstName;
                        staff.MiddleName = model.MiddleName;
                        staff.LastName = model.LastName;
                        staff.ExtraInfo = model.ExtraInfo;
                        staff.City = model.City;
                        // Roles is persisted as one delimited string; it is read back below by
                        // splitting on ';'.
                        staff.Roles = model.RoleCodesToString;
                        staff.IsOnWeighing = model.IsOnWeighing;
                    }
                }

                ctx.SaveChanges();

                var entity = ctx.TournamentStaff.Where(t => t.Id == newId).SingleOrDefault();
                var result = new Models.TournamentStaff();
                if (entity == null)
                {
                    return result;
                }
                // InjectFrom (ValueInjecter) copies the properties that share a name with the
                // entity; Roles is then replaced by the resolved title models.
                result.InjectFrom(entity);

                // Only this tournament's titles are candidates, sorted by their Order field.
                var jt = ctx.JudgeTitles.Where(t => t.TournamentId == tournamentId).OrderBy(c => c.Order);
                var rolesId = entity.Roles.Split(';').ToList();
                // The result follows title Order, not the order in the stored string. For example,
                // a stored "B;A", where title A has Order 1 and title B has Order 2, yields [A,
                // B]. Ids that match no title of this tournament are dropped without error.
                result.Roles = Array.ConvertAll(jt.Where(c => rolesId.Contains(c.Id.ToString())).ToArray(), JudgeTitleConverter.ToClient);

                return result;
            }
        }

        /// <summary>
        /// Inserts or updates a judge title and returns it as read back after saving. New titles
        /// are appended to the end of their tournament's ordering.
        /// </summary>
        public static Models.JudgeTitle AddUpdateJudgeTitle(Models.JudgeTitle model)
        {
            using (var ctx = new TournamentContext())
            {
                var newId = Guid.NewGuid();

                // Only rows with a positive Order count. For existing orders 1, 2 and 5, a new
                // title gets 6; if there are none, or all are 0, it gets 1. This is computed on
                // every call but only used for inserts.
                var lastOrder = ctx.JudgeTitles.Where(t => t.TournamentId == model.TournamentId && t.Order > 0).OrderByDescending(t => t.Order).FirstOrDefault();

                if (model.Id == Guid.Empty)
                {
                    model.Id = newId;
                    model.Order = lastOrder == null ? 1 : lastOrder.Order + 1;
                    var tournament = ctx.Tournaments.Include(t => t.JudgeTitles).SingleOrDefault(t => t.Id == model.TournamentId);
                    // An unknown TournamentId adds nothing, and the read-back then returns a blank
                    // model.
                    if (tournament != null)
                    {
                        var judgeTitle = JudgeTitleConverter.ToServer(model);
                        tournament.JudgeTitles.Add(judgeTitle);
                    }
                }
                else
                {
                    newId = model.Id;
                    var judgeTitle = ctx.JudgeTitles.Where(t => t.Id == model.Id).SingleOrDefault();
                    if (judgeTitle != null)
                    {
                        ctx.JudgeTitles.Attach(judgeTitle);
                        judgeTitle.Name = model.Name;
                        judgeTitle.ShortName = model.ShortName;
                        judgeTitle.Code = model.Code;
                        judgeTitle.Required = model.Required;
                        // On update, Order is taken from the model as given; sibling titles are
                        // not renumbered, so two titles can end up with the same Order.
                        judgeTitle.Order = model.Order;
                    }
                }

                ctx.SaveChanges();

                var entity = ctx.JudgeTitles.Where(t => t.Id == newId).SingleOrDefault();
                var result = new Models.JudgeTitle();
                if (entity == null)
                {
                    return result;
                }
                // Copies the same-named properties of the saved row into the returned model.
                result.InjectFrom(entity);

                return result;
            }
        }

        /// <summary>
        /// Inserts or updates an age-bounded structure of a tournament, using the same insert,
        /// update and read-back flow but with no ordering field.
        /// </summary>
        public static Models.TournamentStructure AddUpdateTournamentStructure(Models.TournamentStructure model)
        {
            using (var ctx = new TournamentContext())
            {
                var newId = Guid.NewGuid();

                if (model.Id == Guid.Empty)
                {
                    model.Id = newId;
                    var tournament = ctx.Tournaments.Include(t => t.TournamentStructures).SingleOrDefault(t => t.Id == model.TournamentId);
                    if (tournament != null)
                    {
                        var structure = TournamentStructureConverter.ToServer(model);
                        tournament.TournamentStructures.Add(structure);
                    }
                }
                else
                {
                    newId = model.Id;
                    var structure = ctx.TournamentStructures.Where(t => t.Id == model.Id).SingleOrDefault();
                    if (structure != null)
                    {
                        ctx.TournamentStructures.Attach(structure);
                        structure.Name = model.Name;
                        structure.MinAge = model.MinAge;
                        structure.MaxAge = model.MaxAge;
                        // MinAge and MaxAge are stored as given; nothing here checks that the
                        // minimum is at most the maximum.
                        structure.ExtraInfo = model.ExtraInfo;
                    }
                }

                ctx.SaveChanges();

                var entity = ctx.TournamentStructures.Where(t => t.Id == newId).SingleOrDefault();
                var result = new Models.TournamentStructure();
                if (entity == null)
                {
                    return result;
                }
                result.InjectFrom(entity);

                return result;
            }
        }

        /// <summary>
        /// Inserts or updates a termination reason. New reasons are appended after the highest
        /// positive Order of their tournament, exactly as judge titles are.
        /// </summary>
        public static Models.TerminationReason AddUpdateTerminationReason(Models.TerminationReason model)
        {
            using (var ctx = new TournamentContext())
            {
                var newId = Guid.NewGuid();

                var lastOrder = ctx.TerminationReasons.Where(t => t.TournamentId == model.TournamentId && t.Order > 0).OrderByDescending(t => t.Order).FirstOrDefault();

                if (model.Id == Guid.Empty)
                {
                    model.Id = newId;
                    // For example, existing reasons with Order 3 and 4 make the new one 5; a
                    // tournament with none starts at 1.
                    model.Order = lastOrder == null ? 1 : lastOrder.Order + 1;
                    var tournament = ctx.Tournaments.Include(t => t.TerminationReasons).SingleOrDefault(t => t.Id == model.TournamentId);
                    if (tournament != null)
                    {
                        var terminationReason = TerminationReasonConverter.ToServer(model);
                        tournament.TerminationReasons.Add(terminationReason);
                    }
                }
                else
                {
                    newId = model.Id;
                    var terminationReason = ctx.TerminationReasons.Where(t => t.Id == model.Id).SingleOrDefault();
                    if (terminationReason != null)
                    {
                        ctx.TerminationReasons.Attach(terminationReason);
                        terminationReason.Name = model.Name;
                        terminationReason.ShortName = model.ShortName;
                        terminationReason.Code = model.Code;
                        // Score and Order are overwritten verbatim on update.
                        terminationReason.Score = model.Score;
                        terminationReason.Order = model.Order;
                    }
                }

                ctx.SaveChanges();

                var entity = ctx.TerminationReasons.Where(t => t.Id == newId).SingleOrDefault();
                var result = new Models.TerminationReason();
                if (entity == null)
                {
                    return result;
                }
                result.InjectFrom(entity);

                return result;
            }
        }

        /// <summary>
        /// Deletes a team and returns true, or returns false if no team has this Id. Before the
        /// removal, every category that holds one of its members' sportsmen is reset.
        /// </summary>
        public static bool DeleteTournamentTeam(Guid id)
        {
            using (var ctx = new Context.TournamentContext())
            {

                var tournamentTeam = ctx.Teams.Where(t => t.Id == id).Include(c => c.TeamMembers).SingleOrDefault();

                if (tournamentTeam != null)
                {
                    // Each member is loaded again as a representative with its Sportsmen included,
                    // so that the sportsmen's category Ids can be reached.
                    foreach (var coach in tournamentTeam.TeamMembers)
                    {
                        var coachEntity = ctx.TeamRepresentitives.Where(t => t.Id == coach.Id).Include(c => c.Sportsmen).SingleOrDefault();
                        if (tournamentTeam != null)
                        {
                            foreach (var sportsman in coachEntity.Sportsmen)
                            {
                                // A category shared by several sportsmen is reset once per
                                // sportsman; the end state is the same.
                                var cat = ctx.TournamentCategories.FirstOrDefault(c => c.Id == sportsman.TournamentCategoryId);
                                if (cat != null)
                                {
                                    // Resetting clears confirmation, sub-categories and every
                                    // bracket (round robin, extra rounds and main), so the
                                    // category has to be confirmed and drawn again.
                                    cat.Confirmed = false;
                                    cat.SubCategories.Clear();
                                    cat.RoundRobin = null;
                                    cat.ExtraRounds = null;
                                    cat.Main = null;
                                }
                            }
                        }
                    }

                    // The removal stays pending until SaveChanges, which commits it together with
                    // all the category resets.
                    ctx.Teams.Remove(tournamentTeam);

                    ctx.SaveChanges();

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Deletes one team representative, after resetting the category of each of its sportsmen.
        /// Returns false when the Id is unknown.
        /// </summary>
        public static bool DeleteTeamMember(Guid id)
        {
            using (var ctx = new Context.TournamentContext())
            {

                var coachEntity = ctx.TeamRepresentitives.Where(t => t.Id == id).Include(c => c.Sportsmen).SingleOrDefault();

                if (coachEntity != null)
                {
                    foreach (var sportsman in coachEntity.Sportsmen)
                    {
                        var cat = ctx.TournamentCategories.FirstOrDefault(c => c.Id == sportsman.TournamentCategoryId);
                        if (cat != null)
                        {
                            cat.Confirmed = false;
                            cat.SubCategories.Clear();
                            cat.RoundRobin = null;
                            cat.ExtraRounds = null;
                            cat.Main = null;
                        }
                    }

                    ctx.TeamRepresentitives.Remove(coachEntity);

                    ctx.SaveChanges();

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Deletes a single sportsman. Its category is reset first, because the draw built from the
        /// old entrant list no longer matches.
        /// </summary>
        public static bool DeleteSportsman(Guid id)
        {
            using (var ctx = new Context.TournamentContext())
            {

                var sEntity = ctx.Sportsmen.Where(t => t.Id == id).SingleOrDefault();

                if (sEntity != null)
                {
                    // A sportsman whose category Id matches no category is still deleted, with
                    // nothing reset.
                    var cat = ctx.TournamentCategories.FirstOrDefault(c => c.Id == sEntity.TournamentCategoryId);
                    if (cat != null)
                    {
                        cat.Confirmed = false;
                        cat.SubCategories.Clear();
                        cat.RoundRobin = null;
                        cat.ExtraRounds = null;
                        cat.Main = null;
                    }

                    ctx.Sportsmen.Remove(sEntity);

                    ctx.SaveChanges();

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Deletes a staff member by Id; no category or judge title is touched. Returns false when
        /// the Id is unknown.
        /// </summary>
        public static bool DeleteJury(Guid id)
        {
            using (var ctx = new Context.TournamentContext())
            {

                var sEntity = ctx.TournamentStaff.Where(t => t.Id == id).SingleOrDefault();

                if (sEntity != null)
                {
                    ctx.TournamentStaff.Remove(sEntity);
                    ctx.SaveChanges();

                    return true;
                }

                return false;
            }
        }

        public static IEnumerable<Models.TournamentCategory> GetTournamentCategories(Guid id)
        {
            using (var ctx = new Context.TournamentContext())
            {
                // ToArray runs the query while the context is still open; a tournament with no
                // categories yields an empty array.
                return Array.ConvertAll(ctx.TournamentCategories.Where(c => c.TournamentId == id).ToArray(), model => Converters.TournamentCategoryConverter.ToClient(model));
            }
        }

        public static IEnumerable<Models.Sportsman> GetTournamentSportsmen(Guid id)
        {
            using (var ctx = new Context.TournamentContext())
            {
                var tournamentTeams = ctx.Teams.Where(c => c.TournamentId == id);

                // Flattens teams into members and members into sportsmen, then materializes the
                // result inside the using block before the conversion runs. A tournament with no
                // teams yields an empty array.
                var sportsmen = tournamentTeams.SelectMany(t => t.TeamMembers.SelectMany(c => c.Sportsmen)).ToArray();
                return Array.ConvertAll(sportsmen, model => Converters.SportsmanConverter.ToClient(model));
            }
        }
    }
}
