/*
 * Confirms sportsmen's combat and individual pattern entries and saves edits to a sportsman, and
 * in both cases keeps category brackets consistent with who is in each category. Each method opens
 * its own TournamentContext, changes rows tracked by that context, and writes everything with one
 * SaveChanges call at the end. When a sportsman's category or active-and-confirmed entry changes,
 * the affected categories are set unconfirmed and their Main and ExtraRounds brackets are cleared,
 * along with RoundRobin for combat. The fight counters and places of the sportsmen in those
 * categories are zeroed. Combat and pattern data are handled by parallel blocks that touch
 * separate fields.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

using Omu.ValueInjecter;

using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Services
{
    public partial class TournamentService
    {
        /// <summary>
        /// Sets Confirmed on the requested format assessment of each listed sportsman, but only
        /// where that assessment exists and is active. Passing None handles both combat and
        /// pattern. A sportsman with no category gets one matched from the tournament's categories,
        /// and each category reached is reset once per call. Returns true after saving, or false if
        /// anything throws.
        /// </summary>
        public static bool BatchUpdateSportsmenConfirmation(Guid id, List<Guid> ids, SportSettings settings, FormatAssessment format, bool confirmed = true)
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    var tournament = GetTournamentWithCategories(id);
                    // Include loads each sportsman's assessments together with the sportsman. The
                    // Contains filter becomes an IN query, so ids with no row are simply absent
                    // and duplicate ids do not produce duplicate sportsmen.
                    var sportsmen = context.Sportsmen.Include(x => x.TournamentFormatAssessments).Where(s=> ids.Contains(s.Id)).ToArray();

                    var sportsmenCategoryIDs = new List<Guid>();
                    var sportsmenPatternCategoryIDs = new List<Guid>();

                    var categories = tournament.TournamentCategorys;
                    var patternCategories = tournament.PatternCategories;

                    foreach (var sportsman in sportsmen)
                    {
                        // The sportsmen are tracked already and are not attached again: Attach on
                        // a tracked entity accepts, and so drops, the resets made to it earlier in
                        // this loop.

                        TournamentFormatAssessmentEntity formatTypeCombat = null;

                        if (format == FormatAssessment.Combat || format == FormatAssessment.None)
                        {
                            // With no combat assessment, or an inactive one, the whole combat
                            // block is skipped: no category is assigned and nothing is reset.
                            formatTypeCombat = context.TournamentFormatAssessments.FirstOrDefault(s => s.SportsmanId == sportsman.Id && s.FormatAssessment == FormatAssessment.Combat);

                            if (formatTypeCombat != null && formatTypeCombat.IsActive)
                            {
                                context.TournamentFormatAssessments.Attach(formatTypeCombat);
                                formatTypeCombat.Confirmed = confirmed;

                                var sportsmanAge = Helpers.GlobalHelper.CalculateAge(sportsman.DateOfBirth, tournament.StartDate, tournament.YearBasedAge);
                                if (!sportsman.TournamentCategoryId.HasValue)
                                {
                                    // Picks the first category in collection order whose gender is
                                    // Mixed or matches and whose age range includes the age at
                                    // both ends. The weight must be above MinWeight and at most
                                    // MaxWeight. For example, with 50–60 and 60–70 kg categories,
                                    // a weight of 60 goes into 50–60, because 60 > 60 fails for
                                    // the second. If nothing matches, the id stays null and the
                                    // reset below is skipped.
                                    sportsman.TournamentCategoryId = categories.FirstOrDefault(c => (c.Gender == Gender.Mixed || c.Gender == sportsman.Gender) && c.MaxAge >= sportsmanAge && c.MinAge <= sportsmanAge && c.MinWeight < sportsman.CurrentWeight && c.MaxWeight >= sportsman.CurrentWeight)?.Id;
                                }

                                // Looks the id up among this tournament's loaded categories, so an
                                // id with no match there skips the reset.
                                var category = categories.FirstOrDefault(c => c.Id == sportsman.TournamentCategoryId);
                                // sportsmenCategoryIDs makes each category reset only once per
                                // call, even when several sportsmen in the batch share it.
                                if (category != null && !sportsmenCategoryIDs.Contains(category.Id))
                                {
                                    var executionSchemas = Enum.GetValues(typeof(ExecutionSchema)).Cast<ExecutionSchema>();
                                    // Loads the category row through this context so that the
                                    // changes below are written by this context's SaveChanges.
                                    var cat = context.TournamentCategories.Where(c => c.Id == sportsman.TournamentCategoryId).FirstOrDefault();
                                    if (cat != null)
                                    {
                                        context.TournamentCategories.Attach(cat);
                                        cat.Confirmed = false;
                                        cat.Main = null;
                                        cat.RoundRobin = null;
                                        cat.ExtraRounds = null;
                                        // Picks the ExecutionSchema member whose integer value
                                        // equals the tournament type's. For example, a type with
                                        // value 2 maps to the schema with value 2. With no such
                                        // member, FirstOrDefault gives the enum's zero value.
                                        cat.ExecutionSchema = executionSchemas.FirstOrDefault(s => (int)s == (int)tournament.TournamentType);

                                        sportsmenCategoryIDs.Add(cat.Id); // so that we don't repeat this operation

                                        // The current sportsman is excluded here because its own
                                        // counters are zeroed after this block. The others have
                                        // their place text set to "0", which comes from the place
                                        // just set to zero.
                                        var sportsmenInCategory = context.Sportsmen.Where(s => s.TournamentCategoryId == cat.Id && s.Id != sportsman.Id);
                                        foreach (var s in sportsmenInCategory)
                                        {
                                            s.Fights = 0;
                                            s.Wins = 0;
                                            s.PlaceInCategory = 0;
                                            s.PlaceAlfaNumeric = s.PlaceInCategory.ToString();
                                        }
                                    }
                                }

                                // These are zeroed whenever the combat assessment is active, even
                                // if the category was reset earlier in this call or none was
                                // found.
                                sportsman.Wins = 0;
                                sportsman.Fights = 0;
                                sportsman.PlaceInCategory = 0;
                            }
                        }

                        // Pattern confirmation runs independently of combat, so with None both
                        // blocks run, each on its own counters.
                        if (format == FormatAssessment.PatternIndividual || format == FormatAssessment.None)
                        {
                            TournamentFormatAssessmentEntity formatTypePattern = context.TournamentFormatAssessments.FirstOrDefault(s => s.SportsmanId == sportsman.Id && s.FormatAssessment == FormatAssessment.PatternIndividual);
                            if (formatTypePattern != null && formatTypePattern.IsActive)
                            {
                                context.TournamentFormatAssessments.Attach(formatTypePattern);
                                formatTypePattern.Confirmed = confirmed;

                                var sportsmanAge = Helpers.GlobalHelper.CalculateAge(sportsman.DateOfBirth, tournament.StartDate, tournament.YearBasedAge);
                                if (!sportsman.TournamentPatternCategoryId.HasValue)
                                {
                                    // Narrows the pattern categories by gender and by an inclusive
                                    // age range. Weight does not count for pattern categories.
                                    var candidates = patternCategories.Where(c => (c.Gender == Gender.Mixed || c.Gender == sportsman.Gender) && c.MaxAge >= sportsmanAge && c.MinAge <= sportsmanAge).ToList();
                                    var orderQual = new List<PatternCategory>();
                                    // A qualification value of -1 or lower means no such
                                    // qualification. Tech matches are added before Sport matches,
                                    // so a Tech category wins the FirstOrDefault below.
                                    if (sportsman.TechQualificationValue > -1)
                                    {
                                        // The range check is inclusive. For example, a tech value
                                        // of 5 fits a Tech category with MinValue 3 and MaxValue
                                        // 6.
                                        orderQual.AddRange(candidates.Where(c => (c.QualificationType == QualificationType.Tech && (sportsman.TechQualificationValue >= c.MinValue && sportsman.TechQualificationValue <= c.MaxValue))).ToList());
                                    }
                                    if (sportsman.SportQualificationValue > -1)
                                    {
                                        orderQual.AddRange(candidates.Where(c => (c.QualificationType == QualificationType.Sport && (sportsman.SportQualificationValue >= c.MinValue && sportsman.SportQualificationValue <= c.MaxValue))).ToList());
                                    }
                                    // Age and gender matches alone never count: if no
                                    // qualification range matched, candidates ends up empty and
                                    // the pattern category id stays null.
                                    candidates.Clear();
                                    if (orderQual.Count() > 0)
                                        candidates.AddRange(orderQual);

                                    sportsman.TournamentPatternCategoryId = candidates.FirstOrDefault()?.Id;
                                }

                                var category = patternCategories.FirstOrDefault(c => c.Id == sportsman.TournamentPatternCategoryId);
                                if (category != null && !sportsmenPatternCategoryIDs.Contains(category.Id))
                                {
                                    var executionSchemas = Enum.GetValues(typeof(ExecutionSchema)).Cast<ExecutionSchema>();
                                    // As with combat, the row is reloaded through this context so
                                    // that its changes are saved here.
                                    var cat = context.TournamentPatternCategories.Where(c => c.Id == sportsman.TournamentPatternCategoryId).FirstOrDefault();
                                    if (cat != null)
                                    {
                                        context.TournamentPatternCategories.Attach(cat);
                                        cat.Confirmed = false;
                                        cat.Main = null;
                                        cat.ExtraRounds = null;
                                        cat.ExecutionSchema = executionSchemas.FirstOrDefault(s => (int)s == (int)tournament.TournamentType);

                                        sportsmenPatternCategoryIDs.Add(cat.Id); // so that we don't repeat this operation

                                        // Excludes the current sportsman, whose pattern counters
                                        // are zeroed after this block.
                                        var sportsmenInCategory = context.Sportsmen.Where(s => s.TournamentPatternCategoryId == cat.Id && s.Id != sportsman.Id);
                                        foreach (var s in sportsmenInCategory)
                                        {
                                            s.PatternFights = 0;
                                            s.PatternWins = 0;
                                            s.PlaceInPatternCategory = 0;
                                            s.PatternPlaceAlfaNumeric = s.PlaceInPatternCategory.ToString();
                                        }
                                    }
                                }

                                // Only the pattern counters are reset here; the combat ones belong
                                // to the fights.
                                sportsman.PatternWins = 0;
                                sportsman.PatternFights = 0;
                                sportsman.PlaceInPatternCategory = 0;
                            }
                        }
                    };

                    tournament.Updated = DateTime.UtcNow;
                    // Everything is saved in one call, so any failure before this leaves the
                    // database unchanged. The caller gets false on any exception.
                    context.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates a sportsman when model.Id is empty and updates the stored one otherwise. On
        /// update it also creates or updates the format assessments and resets the brackets of the
        /// affected categories. It then re-reads the saved row and returns it in client form.
        /// Unlike the batch method, exceptions from SaveChanges reach the caller.
        /// </summary>
        public static Models.Sportsman AddUpdateSportsman(Sportsman model)
        {
            using (var context = new TournamentContext())
            {
                // newId becomes the new sportsman's id on create, or is replaced by the existing
                // id on update. It is used to re-read the row after saving.
                var newId = Guid.NewGuid();

                SportsmanEntity sportsman;
                if (model.Id == Guid.Empty)
                {
                    model.Id = newId;

                    // The new sportsman is added through the coach's Sportsmen collection, so the
                    // insert happens only when a coach with CoachId exists.
                    var coach = context.TeamRepresentitives.SingleOrDefault(t => t.Id == model.CoachId);
                    if (coach != null)
                    {
                        sportsman = SportsmanConverter.ToServer(model);
                        coach.Sportsmen.Add(sportsman);
                    }
                }
                else
                {
                    newId = model.Id;

                    // An empty Guid from the client is treated as no category, both in the change
                    // check below and when the values are copied onto the entity.
                    if (model.TournamentCategoryId == Guid.Empty) model.TournamentCategoryId = null;

                    sportsman = context.Sportsmen.Where(t => t.Id == model.Id).SingleOrDefault();

                    if (sportsman != null)
                    {
                        context.Sportsmen.Attach(sportsman);

                        // Maps each format to whether it was active and confirmed before this
                        // save. If the model lists a format twice, the later entry overwrites the
                        // earlier one.
                        var trackCategoryFormat = new Dictionary<FormatAssessment, bool>();
                        foreach (var format in model.TournamentFormatAssessments)
                        {
                            if (format.Id == Guid.Empty)
                            {
                                //create
                                var f = new TournamentFormatAssessmentEntity() { FormatAssessment = format.FormatAssessment };
                                // The id is set on the model before InjectFrom, so the new entity
                                // takes it over along with the other properties whose names match.
                                format.Id = Guid.NewGuid();

                                if (!trackCategoryFormat.ContainsKey(f.FormatAssessment))
                                {
                                    // This is read before InjectFrom, so it records the new
                                    // entity's initial IsActive and Confirmed values, not the
                                    // model's.
                                    trackCategoryFormat.Add(f.FormatAssessment, f.IsActive && f.Confirmed);
                                }
                                else
                                {
                                    trackCategoryFormat[f.FormatAssessment] = f.IsActive && f.Confirmed;
                                }

                                f.InjectFrom(format);
                                sportsman.TournamentFormatAssessments.Add(f);
                            }
                            else
                            {
                                //update
                                var f = context.TournamentFormatAssessments.FirstOrDefault(a => a.Id == format.Id);
                                if (f != null)
                                {
                                    if (!trackCategoryFormat.ContainsKey(f.FormatAssessment))
                                    {
                                        // Recorded from the stored row before SetValues overwrites
                                        // it with the client's values.
                                        trackCategoryFormat.Add(f.FormatAssessment, f.IsActive && f.Confirmed);
                                    }
                                    else
                                    {
                                        trackCategoryFormat[f.FormatAssessment] = f.IsActive && f.Confirmed;
                                    }

                                    context.TournamentFormatAssessments.Attach(f);
                                    // SetValues copies the client's values by property name onto
                                    // the stored assessment row.
                                    context.Entry(f).CurrentValues.SetValues(format);
                                }
                            }
                        }

                        var oldCategoryId = sportsman.TournamentCategoryId;

                        bool oldCombatActive = false;
                        if (trackCategoryFormat.ContainsKey(FormatAssessment.Combat))
                        {
                            oldCombatActive = trackCategoryFormat[FormatAssessment.Combat];
                        }

                        bool currentCombatActive = false;
                        // Uses the first combat entry in the model. The pattern check further down
                        // accepts any matching entry instead.
                        if (model.TournamentFormatAssessments.Any(f => f.FormatAssessment == FormatAssessment.Combat))
                        {
                            var combat = model.TournamentFormatAssessments.First(f => f.FormatAssessment == FormatAssessment.Combat);
                            currentCombatActive = combat.IsActive && combat.Confirmed;
                        }

                        // For example, if the stored combat entry was confirmed and the model now
                        // sends Confirmed false, the states differ and the brackets are reset,
                        // even though the category id is unchanged.
                        if (oldCategoryId != model.TournamentCategoryId || oldCombatActive != currentCombatActive)
                        {
                            // These zeroed model values reach the stored row only through the
                            // final SetValues call.
                            model.PlaceInCategory = 0;
                            model.PlaceAlfaNumeric = string.Empty;
                            model.Fights = 0;
                            model.Wins = 0;

                            // update the category to unconfirmed state and delete the
                            // bracket because changes was made

                            var executionSchemas = Enum.GetValues(typeof(ExecutionSchema)).Cast<ExecutionSchema>();
                            // Loads both the old and the new category. When the ids are equal this
                            // is one row, and a null id matches nothing. For example, a move from
                            // category A to category B resets both A and B.
                            var categories = context.TournamentCategories.Where(c => new Guid?[] { oldCategoryId, model.TournamentCategoryId }.Contains(c.Id)).ToList();
                            foreach (var cat in categories)
                            {
                                context.TournamentCategories.Attach(cat);
                                cat.Confirmed = false;
                                cat.Main = null;
                                cat.RoundRobin = null;
                                cat.ExtraRounds = null;

                                // This query has no exclusion, so it also covers the edited
                                // sportsman if its stored category is this one.
                                var sportsmenInCategory = context.Sportsmen.Where(s => s.TournamentCategoryId == cat.Id);
                                foreach (var s in sportsmenInCategory)
                                {
                                    context.Sportsmen.Attach(s);
                                    s.Fights = 0;
                                    s.Wins = 0;
                                    s.PlaceInCategory = 0;
                                    s.PlaceAlfaNumeric = s.PlaceInCategory.ToString();
                                }

                                var tournament = context.Tournaments.SingleOrDefault(t => t.Id == cat.TournamentId);
                                if (tournament != null)
                                {
                                    // The schema is only re-derived when the category's tournament
                                    // is found. Otherwise it keeps its previous value.
                                    cat.ExecutionSchema = executionSchemas.FirstOrDefault(s => (int)s == (int)tournament.TournamentType);
                                }
                            }
                        }


                        var oldPatternCategoryId = sportsman.TournamentPatternCategoryId;
                        // The stored state before this save, as recorded for combat above.
                        bool oldPatternCategoryActive = trackCategoryFormat.ContainsKey(FormatAssessment.PatternIndividual) && trackCategoryFormat[FormatAssessment.PatternIndividual];
                        // True if any pattern entry in the model is both active and confirmed.
                        bool currentPatternCategoryActive = model.TournamentFormatAssessments.FirstOrDefault(c => c.FormatAssessment == FormatAssessment.PatternIndividual && c.IsActive && c.Confirmed) != null;

                        // update pattern
                        if (oldPatternCategoryId != model.TournamentPatternCategoryId || oldPatternCategoryActive != currentPatternCategoryActive)
                        {
                            model.PlaceInPatternCategory = 0;
                            model.PatternPlaceAlfaNumeric = string.Empty;
                            model.PatternFights = 0;
                            model.PatternWins = 0;

                            // update the category to unconfirmed state and delete the
                            // bracket because changes was made

                            var categories = context.TournamentPatternCategories.Where(c => new Guid?[] { oldPatternCategoryId, model.TournamentPatternCategoryId }.Contains(c.Id)).ToList();
                            foreach (var cat in categories)
                            {
                                context.TournamentPatternCategories.Attach(cat);
                                cat.Confirmed = false;
                                cat.Main = null;
                                cat.ExtraRounds = null;

                                var sportsmenInCategory = context.Sportsmen.Where(s => s.TournamentPatternCategoryId == cat.Id);
                                foreach (var s in sportsmenInCategory)
                                {
                                    context.Sportsmen.Attach(s);
                                    s.PatternFights = 0;
                                    s.PatternWins = 0;
                                    s.PlaceInPatternCategory = 0;
                                    // For the edited sportsman, this "0" is later replaced by the
                                    // empty string set on the model, when SetValues runs.
                                    s.PatternPlaceAlfaNumeric = s.PlaceInPatternCategory.ToString();
                                }
                            }
                        }

                        // Copies the model's values, including any counters zeroed above, onto the
                        // tracked sportsman by property name.
                        context.Entry(sportsman).CurrentValues.SetValues(model);
                    }
                }

                context.SaveChanges();

                // Re-read by id after saving, so the result shows the stored state for both create
                // and update.
                sportsman = context.Sportsmen.Where(t => t.Id == newId).SingleOrDefault();

                return SportsmanConverter.ToClient(sportsman);
            }
        }


    }
}
