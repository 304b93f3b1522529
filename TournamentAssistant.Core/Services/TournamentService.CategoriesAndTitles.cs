/*
 * Persists tournament data through static methods that each open their own TournamentContext, load
 * rows by id, change them and save once at the end, so nothing is shared between calls except the
 * database. Category saves turn the in-memory BracketsInfo into serialized columns through
 * BracketsHelper and copy each sportsman's results onto the stored rows. Other methods delete
 * lookup rows, reorder judge titles by swapping Order values, import teams and coaches, move
 * sportsmen to new coaches and wipe one format's results. AddCoaches needs every team it names to
 * be stored already, as AddTeams does.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.TmpModels;

namespace TournamentAssistant.Core.Services {
    public partial class TournamentService {
        #region Categories

        /// <summary>
        /// Finds the stored category by id and returns false when there is none. Otherwise it
        /// overwrites area, schema and the three serialized bracket parts, marks the category
        /// confirmed and copies each sportsman's results. Any exception inside the try, including a
        /// Convert.ToByte overflow for a value above 255 or a negative place, returns false before
        /// SaveChanges, so none of the edits reach the database. The lookups before the try are not
        /// covered and their exceptions reach the caller.
        /// </summary>
        public static bool SaveTournamentCategory(TournamentCategory category, bool executionStage = false) {
            using (var context = new TournamentContext()) {
                var serverCategory = context.TournamentCategories.SingleOrDefault(c => c.Id == category.Id);
                if (serverCategory != null) {
                    var tournament = context.Tournaments.FirstOrDefault(t => t.Id == serverCategory.TournamentId);
                    try {
                        context.TournamentCategories.Attach(serverCategory);
                        serverCategory.Area = category.Area;
                        serverCategory.ExecutionSchema = category.BracketsInfo.ExecutionSchema;
                        serverCategory.Confirmed = true;
                        serverCategory.Main = BracketsHelper.GetSerializedBrackets(category.BracketsInfo.Main);
                        serverCategory.RoundRobin = BracketsHelper.GetSerializedRoundRobin(category.BracketsInfo.RoundRobin);
                        serverCategory.ExtraRounds = BracketsHelper.GetSerializedExtraRounds(category.BracketsInfo.ExtraRounds);

                        foreach (var sportsman in category.BracketsInfo.SportsmenInfo) {
                            var serverSportsman = context.Sportsmen.FirstOrDefault(p => p.Id == sportsman.Id);
                            if (serverSportsman != null) {
                                // A category with a single sportsman has no fights, so that
                                // sportsman is given first place. The incoming object is changed
                                // too, and the caller sees the new Place.
                                if (category.BracketsInfo.SportsmenInfo.Count == 1)
                                    sportsman.Place = 1;

                                serverSportsman.ContiniousNumber = sportsman.ContinuousNumber;
                                serverSportsman.SortitionNumber = Convert.ToByte(sportsman.SortitionNumber);
                                serverSportsman.PlaceInCategory = Convert.ToByte(sportsman.Place);
                                // Negative win and fight counts are stored as 0, so only values
                                // above 255 can overflow here.
                                serverSportsman.Wins = Convert.ToByte(sportsman.Wins < 0 ? 0 : sportsman.Wins);
                                serverSportsman.Fights = Convert.ToByte(sportsman.Fights < 0 ? 0 : sportsman.Fights);
                                // The composite text place is used only when the tournament
                                // enables it, the schema is not round robin and the place is 5 or
                                // worse. Places 1 to 4, and every place in a round robin, are
                                // stored as the plain number.
                                if (tournament?.UseCompositePlace == true &&
                                    category.BracketsInfo.ExecutionSchema != ExecutionSchema.RoundRobin &&
                                    sportsman.Place > 4) {
                                    var upperHalf = BracketsHelper.GetTopPowOfTwo(serverSportsman.PlaceInCategory);
                                    // A place the helper reports as a power of two is shown as a
                                    // range ending at that place. It starts one above the helper's
                                    // bottom power for place minus one. For example, if 8 counts
                                    // as a power of two and the helper gives 4 for 7, the text is
                                    // "5-8". Any other place is shown as a range from the place up
                                    // to the helper's top power for it.
                                    if (BracketsHelper.IsPowerOfTwo(serverSportsman.PlaceInCategory)) {
                                        serverSportsman.PlaceAlfaNumeric =
                                            $"{BracketsHelper.GetBottomPowOfTwo(serverSportsman.PlaceInCategory - 1) + 1}-{sportsman.Place}";
                                    } else {
                                        serverSportsman.PlaceAlfaNumeric = $"{sportsman.Place}-{upperHalf}";
                                    }
                                } else {
                                    serverSportsman.PlaceAlfaNumeric = serverSportsman.PlaceInCategory.ToString();
                                }
                            }
                        }

                        context.SaveChanges();
                        return true;
                    } catch (Exception) {
                        return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Follows the same path as SaveTournamentCategory, but it writes the pattern place, wins
        /// and fights columns and never the round-robin column. When the category is not run as
        /// brackets, only Area and Confirmed change. The brackets and sportsmen are then left as
        /// stored.
        /// </summary>
        public static bool SaveTournamentPatternCategory(PatternCategory category, bool executionStage = false) {
            using (var context = new TournamentContext()) {
                var serverCategory = context.TournamentPatternCategories.SingleOrDefault(c => c.Id == category.Id);
                if (serverCategory != null) {
                    var tournament = context.Tournaments.FirstOrDefault(t => t.Id == serverCategory.TournamentId);
                    try {
                        context.TournamentPatternCategories.Attach(serverCategory);
                        serverCategory.Area = category.Area;
                        serverCategory.Confirmed = true;

                        if (category.IsBracketsExecutionType) {
                            serverCategory.ExecutionSchema = category.BracketsInfo.ExecutionSchema;
                            serverCategory.Main = BracketsHelper.GetSerializedBrackets(category.BracketsInfo.Main);
                            serverCategory.ExtraRounds = BracketsHelper.GetSerializedExtraRounds(category.BracketsInfo.ExtraRounds);

                            foreach (var sportsman in category.BracketsInfo.SportsmenInfo) {
                                var serverSportsman =
                                    context.Sportsmen.FirstOrDefault(p => p.Id == sportsman.Id);
                                if (serverSportsman != null) {
                                    context.Sportsmen.Attach(serverSportsman);
                                    // A lone sportsman gets pattern place 1, and the caller's
                                    // object is changed as well.
                                    if (category.BracketsInfo.SportsmenInfo.Count == 1)
                                        sportsman.PlaceInPatternCategory = 1;

                                    serverSportsman.ContiniousNumber = sportsman.ContinuousNumber;
                                    serverSportsman.SortitionNumber = Convert.ToByte(sportsman.SortitionNumber);
                                    serverSportsman.PlaceInPatternCategory =
                                        Convert.ToByte(sportsman.PlaceInPatternCategory);
                                    serverSportsman.PatternWins =
                                        Convert.ToByte(sportsman.PatternWins < 0 ? 0 : sportsman.PatternWins);
                                    serverSportsman.PatternFights =
                                        Convert.ToByte(sportsman.PatternFights < 0 ? 0 : sportsman.PatternFights);
                                    // The text place for patterns is always the plain number.
                                    // There is no composite range as in the combat save.
                                    serverSportsman.PatternPlaceAlfaNumeric =
                                        serverSportsman.PlaceInPatternCategory.ToString();
                                }
                            }
                        }

                        context.SaveChanges();
                        return true;
                    } catch (Exception) {
                        return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Writes only the bracket parts that are non-null on the incoming model, and a null part
        /// keeps its stored value. Ids with no stored category are skipped. All categories are
        /// saved in one SaveChanges, so they are written together or not at all.
        /// </summary>
        public static void SaveCategoryBracketsOrders(List<TournamentCategory> categories) {
            using (var context = new TournamentContext()) {
                foreach (var cat in categories) {
                    var category = context.TournamentCategories.SingleOrDefault(c => c.Id == cat.Id);
                    if(category == null)
                        continue;
                    context.TournamentCategories.Attach(category);
                    if (cat.BracketsInfo.Main != null)
                        category.Main = BracketsHelper.GetSerializedBrackets(cat.BracketsInfo.Main);
                    if (cat.BracketsInfo.RoundRobin != null)
                        category.RoundRobin = BracketsHelper.GetSerializedRoundRobin(cat.BracketsInfo.RoundRobin);
                    if (cat.BracketsInfo.ExtraRounds != null)
                        category.ExtraRounds = BracketsHelper.GetSerializedExtraRounds(cat.BracketsInfo.ExtraRounds);
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Changes only the Area column. An unknown id returns quietly with nothing saved.
        /// </summary>
        public static void UpdateCategoryArea(Guid id, int area) {
            using (var context = new TournamentContext()) {
                var category = context.TournamentCategories.SingleOrDefault(c => c.Id == id);
                if (category == null)
                    return;
                context.TournamentCategories.Attach(category);
                category.Area = area;
                context.SaveChanges();
            }
        }

        #endregion

        #region Tournament

        /// <summary>
        /// Only the model's Id is read. A tournament that is not found is ignored without any
        /// signal to the caller.
        /// </summary>
        public static void UpdateTournamentState(Tournament model, int state) {
            using (var context = new TournamentContext()) {
                var tournament = context.Tournaments.Where(t => t.Id == model.Id).SingleOrDefault();
                if (tournament != null) {
                    context.Tournaments.Attach(tournament);
                    tournament.State = state;
                    context.SaveChanges();
                }
            }
        }

        #endregion

        #region JudgeTitles

        public static bool DeleteJudgeTitle(Guid id) {
            using (var context = new TournamentContext()) {
                var title = context.JudgeTitles.FirstOrDefault(t => t.Id == id);
                if (title != null) {
                    context.JudgeTitles.Remove(title);

                    // Roles holds title ids joined by ';', as the staff converter writes them. The
                    // Contains match picks every staff member whose list mentions this id.
                    var staffMembers = context.TournamentStaff.Where(t => t.Roles.Contains(id.ToString())).ToList();
                    foreach (var staffMember in staffMembers) {
                        var ind = staffMember.Roles.IndexOf(id.ToString());
                        // When the id is first, its trailing ';' is removed with it, and when it is
                        // the only one, the list becomes empty. When it is later in the list, its
                        // leading ';' is removed. This keeps the list free of empty entries.
                        if (ind == 0)
                            staffMember.Roles = staffMember.Roles == id.ToString() ? string.Empty : staffMember.Roles.Replace($"{id.ToString()};", string.Empty);
                        if (ind > 0)
                            staffMember.Roles = staffMember.Roles.Replace($";{id.ToString()}", string.Empty);
                    }

                    // The title removal and every edit to the staff role lists are saved in one
                    // call, so they succeed or fail together.
                    context.SaveChanges();
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region TerminationReasons

        public static bool DeleteTerminationReason(Guid id) {
            using (var context = new TournamentContext()) {
                var terminationReason = context.TerminationReasons.FirstOrDefault(t => t.Id == id);
                if (terminationReason != null) {
                    context.TerminationReasons.Remove(terminationReason);
                    context.SaveChanges();
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region TournamentStructures

        public static bool DeleteTournamentStructure(Guid id) {
            using (var context = new TournamentContext()) {
                var tournamentStructure = context.TournamentStructures.FirstOrDefault(t => t.Id == id);
                if (tournamentStructure != null) {
                    context.TournamentStructures.Remove(tournamentStructure);
                    context.SaveChanges();
                    return true;
                }

                return false;
            }
        }
        #endregion
        
        #region Judge Titles

        /// <summary>
        /// Moves the title one step toward Order 1 by swapping with the title at Order − 1 in the
        /// same tournament. A title already at 1 is left as it is, and true is still returned. The
        /// neighbour receives the Order value the caller passed, not the stored one. For example, a
        /// title at 3 with a neighbour at 2 ends at 2 and the neighbour at 3.
        /// </summary>
        public static bool MoveJudgeTitleUp(JudgeTitle title) {
            using (var context = new TournamentContext()) {
                var entity = context.JudgeTitles.FirstOrDefault(t => t.Id == title.Id);
                if (entity != null) {
                    if (entity.Order > 1) {
                        var minOrderedTitle =
                            context.JudgeTitles.FirstOrDefault(
                                t => t.TournamentId == title.TournamentId && t.Order == entity.Order - 1);
                        // If there is no title at Order − 1, the entity still moves up and takes
                        // that order.
                        if (minOrderedTitle != null)
                            minOrderedTitle.Order = title.Order;
                        // The pre-decrement also lowers the caller's title.Order, so the in-memory
                        // model matches what is saved.
                        entity.Order = --title.Order;
                        context.SaveChanges();
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Swaps the title with the nearest higher Order in the same tournament, which is not
        /// always Order + 1. Every title at that order takes the old order. A title already at the
        /// bottom stays put and the method still returns true.
        /// </summary>
        public static bool MoveJudgeTitleDown(JudgeTitle title) {
            using (var context = new TournamentContext()) {
                var serverTitle = context.JudgeTitles.FirstOrDefault(t => t.Id == title.Id);
                if (serverTitle != null) {
                    // The search starts from the caller's title.Order, not the stored one. It
                    // takes the smallest order above it, so a gap is skipped: with orders 1, 2 and
                    // 5, the title at 2 moves to 5. When nothing is higher, the title's own order
                    // is used and the swap below changes nothing.
                    var nextMinOrder =
                        context.JudgeTitles.Where(
                            t =>
                                t.TournamentId == title.TournamentId && t.Order > title.Order).OrderBy(t => t.Order).ToList
                            ().FirstOrDefault()?.Order ?? title.Order;
                    // Every title at the target order is moved into the old slot, so titles that
                    // share an order move together.
                    foreach (var judgeTitleEntity in context.JudgeTitles.Where(
                        t => t.TournamentId == title.TournamentId && t.Order == nextMinOrder))
                        judgeTitleEntity.Order = title.Order;
                    // The chained assignment updates both the stored entity and the caller's
                    // object to the new order.
                    serverTitle.Order = title.Order = nextMinOrder;
                    context.SaveChanges();
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region Deleted teams representatives sportsmen

        /// <summary>
        /// The tournament must exist, because its Teams collection is used without a check. Each
        /// new team keeps the id and TournamentId from the input rather than the tournamentId
        /// argument. The tournament id argument only picks which collection the team is added to.
        /// </summary>
        public static void AddTeams(List<TeamTmp> teams, Guid tournamentId) {
            using (var context = new TournamentContext()) {
                var tournament = context.Tournaments.SingleOrDefault(t => t.Id == tournamentId);
                foreach (var team in teams) {
                    var newTeam = new TeamEntity {
                        Id = team.Id,
                        City = team.City,
                        Name = team.Name,
                        ShortName = team.ShortName,
                        TournamentId = team.TournamentId
                    };
                    tournament.Teams.Add(newTeam);
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Each coach is created with its supplied id and attached to the team named by NewTeamId,
        /// which must already be stored. A new MemberStatus row with its own fresh id marks that
        /// person as a coach. Everything is saved at once at the end.
        /// </summary>
        public static void AddCoaches(List<TeamRepresentitiveTmp> coaches) {
            using (var context = new TournamentContext()) {
                foreach (var coach in coaches) {
                    var team = context.Teams.SingleOrDefault(t => t.Id == coach.NewTeamId);

                    var newCoach = new TeamRepresentitiveEntity {
                        Id = coach.Id,
                        FirstName = coach.FirstName,
                        MiddleName = coach.MiddleName,
                        LastName = coach.LastName,
                        Description = coach.Description,
                        TeamId = coach.NewTeamId
                    };

                    context.MemberStatuses.Add(new MemberStatusEntity {
                        Id = Guid.NewGuid(),
                        CoachId = coach.Id,
                        Status = MemberStatus.Coach
                    });

                    team.TeamMembers.Add(newCoach);
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Points each known sportsman at the coach in NewCoachId. Ids with no stored sportsman are
        /// skipped, and all changes are saved together.
        /// </summary>
        public static void ReAssignSportsmen(List<SportsmanTmp> sportsmen) {
            using (var context = new TournamentContext()) {
                foreach (var sportsman in sportsmen) {
                    var serverSportsman =
                        context.Sportsmen.Where(t => t.Id == sportsman.Id)
                            .SingleOrDefault();
                    if (serverSportsman != null) {
                        context.Sportsmen.Attach(serverSportsman);
                        serverSportsman.CoachId = sportsman.NewCoachId;
                    }
                }

                context.SaveChanges();
            }
        }

        #endregion

        /// <summary>
        /// Clears every result of one format for every sportsman of the tournament's teams. It also
        /// clears the brackets of each category involved, and all of it is saved in one SaveChanges
        /// at the end.
        /// </summary>
        public static bool DeactivateTournamentFormat(Guid id, FormatAssessment formatAssessment) {
            using (var context = new TournamentContext()) {
                // The format assessments are loaded together with the sportsmen because the loop
                // reads them for every sportsman. The entities below are all tracked by this context
                // and are not attached again: Attach on a tracked entity accepts, and so drops, the
                // changes made to it earlier in the loop.
                var sportsmen =
                    context.Teams.Where(team => team.TournamentId == id).SelectMany(team => team.TeamMembers).SelectMany(tr => tr.Sportsmen).Include(
                        s=>s.TournamentFormatAssessments).ToList();
                
                // Only Combat and PatternIndividual change anything. Any other format value passes
                // the loop with no edits, and the method still saves and returns true.
                foreach (var sportsman in  sportsmen) {
                    // For combat, the sportsman's combat assessment is unconfirmed and
                    // deactivated, and the combat results are zeroed, with an empty text place.
                    if (formatAssessment == FormatAssessment.Combat) {
                        var eval = sportsman.TournamentFormatAssessments.FirstOrDefault(s => s.FormatAssessment == FormatAssessment.Combat);
                        if (eval != null) {
                            context.TournamentFormatAssessments.Attach(eval);
                            eval.Confirmed = false;
                            eval.IsActive = false;
                        }
                        sportsman.PlaceInCategory = 0;
                        sportsman.PlaceAlfaNumeric = string.Empty;
                        sportsman.Fights = 0;
                        sportsman.Wins = 0;
                        // The sportsman's category loses its confirmation and all three bracket
                        // parts. The other sportsmen in it are zeroed as well. Their text place
                        // becomes "0" rather than empty, because it is built from the zeroed
                        // place. This runs again for each sportsman of the same category, so a
                        // category is reset once per member.
                        foreach (var cat in context.TournamentCategories.Where(c=>c.Id == sportsman.TournamentCategoryId).ToList()) {
                            cat.Confirmed = false;
                            cat.Main = null;
                            cat.RoundRobin = null;
                            cat.ExtraRounds = null;
                            // The current sportsman is excluded because it was already reset above
                            // with an empty text place.
                            var sportsmenInCat = context.Sportsmen.Where(s => s.TournamentCategoryId == cat.Id && s.Id != sportsman.Id);
                            foreach (var tm in sportsmenInCat) {
                                tm.Fights = 0;
                                tm.Wins = 0;
                                tm.PlaceInCategory = 0;
                                tm.PlaceAlfaNumeric = tm.PlaceInCategory.ToString();
                            }
                        }
                    }
                    // The pattern branch mirrors the combat one on the pattern columns. The
                    // category's round-robin part is not touched because pattern categories are
                    // saved without it.
                    if (formatAssessment == FormatAssessment.PatternIndividual) {
                        // The extra SportsmanId test narrows the match to assessments whose
                        // SportsmanId equals this sportsman's Id.
                        var eval = sportsman.TournamentFormatAssessments.FirstOrDefault(s => s.SportsmanId == sportsman.Id && s.FormatAssessment == FormatAssessment.PatternIndividual);
                        if (eval != null) {
                            context.TournamentFormatAssessments.Attach(eval);
                            eval.Confirmed = false;
                            eval.IsActive = false;
                        }
                        sportsman.PlaceInPatternCategory = 0;
                        sportsman.PatternPlaceAlfaNumeric = string.Empty;
                        sportsman.PatternFights = 0;
                        sportsman.PatternWins = 0;
                        foreach (var cat in context.TournamentPatternCategories.Where(c=>c.Id == sportsman.TournamentPatternCategoryId).ToList()) {
                            cat.Confirmed = false;
                            cat.Main = null;
                            cat.ExtraRounds = null;
                            // Other members of the pattern category get pattern place 0 and a text
                            // place of "0". The current sportsman keeps the empty text set just
                            // above.
                            var sportsmenInCat = context.Sportsmen.Where(s => s.TournamentPatternCategoryId == cat.Id && s.Id != sportsman.Id);
                            foreach (var tm in sportsmenInCat) {
                                tm.PatternFights = 0;
                                tm.PatternWins = 0;
                                tm.PlaceInPatternCategory = 0;
                                tm.PatternPlaceAlfaNumeric = tm.PlaceInPatternCategory.ToString();
                            }
                        }
                    }
                }
                
                // The tracked sportsmen, assessments, categories and category members are all
                // written in this single call.
                context.SaveChanges();
                return true;
            }
        }
    }
}
