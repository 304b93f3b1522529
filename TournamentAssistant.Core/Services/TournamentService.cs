/*
 * Reads tournaments, their related data, sport settings and statistics from a TournamentContext,
 * and saves edited category subgroups back to it. Each method opens its own context in a using
 * block, queries entities and passes them through a converter's ToClient, so no context is held
 * between calls. The readers return null when no row matches the id. GetLocalTournaments and
 * GetSportSettings also return null when an exception is thrown, while SaveCategoriesWithSubgroups
 * reports success or failure as a Boolean and logs the failure.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using NLog;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Services {

    public partial class TournamentService {

        public static IEnumerable<Tournament> GetLocalTournaments() {
            using(var context = new TournamentContext()) {
                try {
                    // ToArray runs the ordered query before conversion, so ToClient is applied in
                    // memory rather than in a query that Entity Framework would have to translate
                    // to SQL.
                    var tournaments = context.Tournaments
                        .OrderByDescending(t => t.StartDate)
                        .ToArray();

                    return tournaments.Select(TournamentConverter.ToClient)
                        .ToArray();
                }
                catch(MigrationsException e) {
                    // Migration failures go to the console instead of the logger, with up to two
                    // levels of inner exception messages and the stack trace.
                    Console.WriteLine("MigrationsException: " + e.Message);
                    if(e.InnerException != null) {
                        Console.WriteLine("Inner Exception: " + e.InnerException.Message);
                        if(e.InnerException.InnerException != null) {
                            Console.WriteLine("Inner Exception 2: " + e.InnerException.InnerException.Message);
                        }
                    }
                    Console.WriteLine("Stack Trace: " + e.StackTrace);

                    // Callers get null rather than an empty sequence on failure, so they must
                    // check for it.
                    return null;
                }
                catch(Exception e) {

                    // Any other failure is logged with its full text, and the method also returns
                    // null.
                    logger.Error(e.ToString());
                    return null;
                }
            }
        }

        public static SportSettings GetSportSettings(Guid id) {
            using(var context = new TournamentContext()) {
                try {
                    // Every exception is swallowed without logging and turned into null, including
                    // any thrown by the converter.
                    return SportSettingsConverter.ToClient(context.SportSettings.FirstOrDefault(s => s.Id == id));
                }
                catch(Exception) {
                    return null;
                }
            }
        }

        /// <summary>
        /// Only top-level categories, those without ParentCategoryId, are walked, and their
        /// subgroups are reached through SubCategories. Incoming parents with no stored row are
        /// skipped. Nothing is written until the single SaveChanges at the end, so an exception
        /// anywhere before it leaves the database untouched and yields false.
        /// </summary>
        public static Boolean SaveCategoriesWithSubgroups(IEnumerable<TournamentCategory> categories) {
            using(var context = new TournamentContext()) {
                try {
                    foreach(var cat in categories.Where(c => c.ParentCategoryId.HasValue == false)) {
                        var model = context.TournamentCategories.Include(c => c.SubCategories).FirstOrDefault(c => c.Id == cat.Id);
                        if(model != null) {
                            // When stored subgroups exist but the incoming category has none, the
                            // athletes of all old subgroups are reset and moved back into the
                            // parent by taking its id.
                            if(model.SubCategories.Count > 0 && cat.SubCategories.Count == 0) {
                                foreach(var sportsman in model.SubCategories.SelectMany(c => c.People)) {
                                    sportsman.SortitionNumber = 0;
                                    sportsman.PlaceInCategory = 0;
                                    sportsman.PlaceAlfaNumeric = string.Empty;
                                    sportsman.Fights = 0;
                                    sportsman.Wins = 0;
                                    sportsman.TournamentCategoryId = model.Id;
                                }
                            }

                            // Only unconfirmed stored subgroups that are missing from the incoming
                            // list are deleted, so confirmed ones survive even when absent. ToList
                            // lets Remove run without changing the collection being enumerated.
                            foreach(var existingSub in model.SubCategories.Where(c => c.Confirmed == false).ToList()) {
                                if(cat.SubCategories.Any(c => c.Id == existingSub.Id) == false) {
                                    //моделька пропала
                                    context.TournamentCategories.Remove(existingSub);
                                }
                            }
                            foreach(var childModel in cat.SubCategories) {
                                // SingleOrDefault throws when two rows share an id, which ends the
                                // save with false.
                                var existingSubCat = context.TournamentCategories.Where(c => c.Id == childModel.Id).SingleOrDefault();
                                if(existingSubCat != null) {
                                    context.TournamentCategories.Attach(existingSubCat);
                                    // After the incoming values are copied, the bracket data in
                                    // Main, ExtraRounds and RoundRobin is cleared and Confirmed is
                                    // reset, so a changed subgroup must be drawn and confirmed
                                    // again.
                                    context.Entry(existingSubCat).CurrentValues.SetValues(childModel);
                                    existingSubCat.Main = null;
                                    existingSubCat.ExtraRounds = null;
                                    existingSubCat.RoundRobin = null;
                                    existingSubCat.Confirmed = false;
                                }
                                else {
                                    // An unknown subgroup is built from the incoming model and
                                    // added under the stored parent, unconfirmed.
                                    var subEntity = TournamentCategoryConverter.ToServer(childModel);
                                    subEntity.ParentCategoryId = model.Id;
                                    subEntity.Confirmed = false;

                                    // New subgroups without an id get one here, so that several
                                    // new subgroups in the same save do not collide on an empty
                                    // Guid. The model takes it too, for its athletes below.
                                    if(subEntity.Id == Guid.Empty) subEntity.Id = childModel.Id = Guid.NewGuid();

                                    model.SubCategories.Add(subEntity);
                                }

                                // Athletes listed under a subgroup are stored with the subgroup's
                                // id. Their category info is cleared first.
                                foreach(var sportsman in childModel.People) {
                                    // The athlete's category info is cleared before it takes the
                                    // subgroup id, so the values copied into the stored row carry
                                    // no old placing.
                                    sportsman.ClearCategoryInfo();
                                    sportsman.TournamentCategoryId = childModel.Id;

                                    // Only athletes already stored are updated. An athlete whose
                                    // id has no row is not inserted.
                                    var s = context.Sportsmen.Where(c => c.Id == sportsman.Id).SingleOrDefault();
                                    if(s != null) {
                                        // IsMovedToCategory is read before SetValues and written
                                        // back afterwards, so the incoming copy cannot change it.
                                        var isMovedToCategory = s.IsMovedToCategory;
                                        context.Sportsmen.Attach(s);
                                        context.Entry(s).CurrentValues.SetValues(sportsman);
                                        s.IsMovedToCategory = isMovedToCategory;
                                    }
                                }
                            }

                            // The parent gets the incoming values and the same reset as its
                            // subgroups: bracket data cleared and Confirmed set to false.
                            context.TournamentCategories.Attach(model);
                            context.Entry(model).CurrentValues.SetValues(cat);
                            model.Main = null;
                            model.ExtraRounds = null;
                            model.RoundRobin = null;
                            model.Confirmed = false;
                        }
                    }

                    context.SaveChanges();

                    return true;
                }
                catch(Exception ex) {
                    logger.Error(ex.ToString());
                }
                // Reached only after an exception has been logged.
                return false;
            }
        }

        /// <summary>
        /// Unlike GetLocalTournaments, this has no try block, so database errors, or duplicate ids
        /// rejected by SingleOrDefault, reach the caller.
        /// </summary>
        public static Tournament GetTournament(Guid id) {
            using(var context = new TournamentContext()) {
                var model = context.Tournaments.Where(t => t.Id == id)
                    .SingleOrDefault();
                if(model != null) return TournamentConverter.ToClient(model);
                return null;
            }
        }

        /// <summary>
        /// Works the same way as GetTournament, but for a structure, using
        /// TournamentStructureConverter.
        /// </summary>
        public static TournamentStructure GetTournamentStructure(Guid id) {
            using(var context = new TournamentContext()) {
                var model = context.TournamentStructures.Where(t => t.Id == id)
                    .SingleOrDefault();
                if(model != null) return TournamentStructureConverter.ToClient(model);
                return null;
            }
        }

        /// <summary>
        /// TournamentStructures is loaded eagerly so that the converter has it after the context is
        /// disposed.
        /// </summary>
        public static Tournament GetTournamentWithStructures(Guid id) {
            using(var context = new TournamentContext()) {
                var model = context.Tournaments.Where(t => t.Id == id)
                    .Include(t => t.TournamentStructures)
                    .SingleOrDefault();
                if(model != null) {
                    return TournamentConverter.ToClient(model);
                }
                return null;
            }
        }

        /// <summary>
        /// Registered counts come from every sportsman of every team member of the tournament.
        /// Approved counts come from the categories returned by GetActiveTournamentCategories.
        /// Genders other than Male and Female are counted in neither. Returns null for an unknown
        /// id.
        /// </summary>
        public static TournamentStatistics GetTournamentStatistics(Guid id) {
            using(var context = new TournamentContext()) {
                var model = context.Tournaments.Where(t => t.Id == id).SingleOrDefault();
                if(model != null) {
                    var teams = context.Teams.Where(t => t.TournamentId == id)
                        .Include(t => t.TeamMembers
                            .Select(c => c.Sportsmen))
                        .ToList();

                    var categories = GetActiveTournamentCategories(id);

                    var stats = new TournamentStatistics {
                        TournamentName = model.Name,
                        MaleRegistered = teams.Sum(t => t.TeamMembers.SelectMany(s => s.Sportsmen).Count(p => p.Gender == Gender.Male)),
                        FemaleRegistered = teams.Sum(t => t.TeamMembers.SelectMany(s => s.Sportsmen).Count(p => p.Gender == Gender.Female))
                    };

                    // Medals are counted from PeopleCount and the schema. For example, a category
                    // of 5 under any other schema adds 1 gold, 1 silver and 2 bronze. A category
                    // of 1 adds only a gold.
                    foreach(var category in categories) {
                        stats.MaleApproved += category.People.Count(p => p.Gender == Gender.Male);
                        stats.FemaleApproved += category.People.Count(p => p.Gender == Gender.Female);
                        stats.MaleCategories += category.Gender == Gender.Male ? 1 : 0;
                        stats.FemaleCategories += category.Gender == Gender.Female ? 1 : 0;

                        // Every active category adds one gold, even one with a single athlete.
                        stats.GoldCount++;

                        // A silver needs at least two athletes.
                        if(category.PeopleCount > 1) stats.SilverCount++;

                        // Exactly three athletes gives one bronze. More than three gives one
                        // bronze under SingleEliminationOneThirdPlace or RoundRobin, and two
                        // bronzes under any other schema.
                        if(category.PeopleCount >= 3) {
                            //Для схемы олимпийки
                            if(category.PeopleCount == 3) stats.BronzeCount++;
                            else if(category.PeopleCount > 3 && (category.BracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace || category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)) stats.BronzeCount++;
                            else stats.BronzeCount += 2;
                        }
                    }

                    return stats;
                }
                return null;
            }
        }

        /// <summary>
        /// The five related collections are included so the converted tournament carries them
        /// without further queries.
        /// </summary>
        public static Tournament GetTournamentWithExtraInfo(Guid id) {
            using(var context = new TournamentContext()) {
                var model = context.Tournaments
                    .Where(t => t.Id == id)
                    .Include(t => t.WeightCategories)
                    .Include(t => t.TournamentPatternCategories)
                    .Include(t => t.TerminationReasons)
                    .Include(t => t.JudgeTitles)
                    .Include(t => t.Staff)
                    .SingleOrDefault();
                if(model != null) {
                    return TournamentConverter.ToClient(model);
                }
                return null;
            }
        }

        /// <summary>
        /// Only PatternSettings is included, for callers that need those settings.
        /// </summary>
        public static Tournament GetTournamentWithPatternSettings(Guid id) {
            using(var context = new TournamentContext()) {
                var model = context.Tournaments
                    .Where(t => t.Id == id)
                    .Include(t => t.PatternSettings)
                    .SingleOrDefault();
                if(model != null) {
                    return TournamentConverter.ToClient(model);
                }
                return null;
            }
        }

        /// <summary>
        /// Both TournamentCategorys and TournamentPatternCategories are included before conversion,
        /// and the result is null for an unknown id.
        /// </summary>
        public static Tournament GetTournamentWithCategories(Guid id) {
            using(var context = new TournamentContext()) {
                var model = context.Tournaments
                    .Where(t => t.Id == id)
                    .Include(t => t.TournamentCategorys)
                    .Include(t => t.TournamentPatternCategories)
                    .SingleOrDefault();
                if(model != null) {
                    return TournamentConverter.ToClient(model);
                }
                return null;
            }
        }
    }

}
