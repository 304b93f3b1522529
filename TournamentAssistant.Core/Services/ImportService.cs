using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using TournamentAssistant.Core.Context;
using TournamentAssistant.Core.Converters;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Services
{
    public class ImportService
    {
        /// <summary>
        /// Imports a whole tournament from the model. It inserts a new tournament, or refreshes the
        /// stored one when a row with the model's Id already exists. All changes go through one
        /// context and one SaveChanges, so nothing is written until every step has succeeded.
        /// </summary>
        public static void ImportTournament(Tournament model)
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    // SingleOrDefault returns null when no tournament has this Id, and that null
                    // is what chooses the insert path below.
                    TournamentEntity existingTournament = context.Tournaments.Where(t => t.Id == model.Id).SingleOrDefault();
                    if (existingTournament == null)
                    {
                        // A new tournament always starts at state 1, whatever State the incoming
                        // model carries.
                        model.State = 1;
                        ImportNewTournament(model, context);
                    }
                    else
                    {
                        // On re-import the stored State is copied into the model before the values
                        // are copied back. Otherwise SetValues would overwrite the tournament's
                        // progress with the model's value.
                        model.State = existingTournament.State;
                        // Only the tournament's own columns and permissions are refreshed here.
                        // Teams, categories, titles and reasons of an existing tournament stay as
                        // stored on re-import.
                        UpdateTournamentInfo(model, context, existingTournament);
                    }

                    // In Entity Framework 6 SaveChanges writes all tracked inserts, updates and
                    // deletes in one transaction. A failure therefore leaves the database as it
                    // was.
                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Validation failures are logged and undone in the tracker, and the original
                    // exception is then rethrown unchanged to the caller.
                    GetErrorAndRollback(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the chosen parts of a stored tournament from the model; each flag turns one part
        /// on. The steps run in a fixed order: common info, judge titles, termination reasons,
        /// teams, then weight categories. When no tournament has the model's Id, no step runs and
        /// SaveChanges has nothing to write.
        /// </summary>
        public static void UpdateTournament(Tournament model, bool updateCommonInfo, bool updateCategories, bool updateTeams, bool updateJury, bool updateReasons)
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    TournamentEntity existingTournament = context.Tournaments.Where(t => t.Id == model.Id).SingleOrDefault();
                    if (existingTournament != null)
                    {
                        if (updateCommonInfo)
                        {
                            // The stored State wins over the model's, as on re-import, so updating
                            // common info never moves the tournament to another state.
                            model.State = existingTournament.State;
                            UpdateTournamentInfo(model, context, existingTournament);

                            //HotFix
                            AddSportSettings(model, context);
                            // The hash is computed after the new values have been copied in, so it
                            // reflects the updated common info. It is recomputed only when
                            // updateCommonInfo is set.
                            existingTournament.Hash = existingTournament.CalculateHash();
                        }
                        if (updateJury)
                        {
                            // Judge titles are synchronised by Id. Stored titles missing from the
                            // model are deleted, matching ones are overwritten, and unknown ones
                            // are inserted with fresh ids.
                            UpdateJudgeTitles(model, context, existingTournament);
                        }
                        if (updateReasons)
                        {
                            UpdateTerminationReasons(model, context, existingTournament);
                        }
                        if (updateTeams)
                        {
                            // Only teams whose Id is not yet stored are added. Teams that already
                            // exist are not changed by this step.
                            UpdateTeams(model, context, existingTournament);
                        }
                        if (updateCategories)
                        {
                            // Weight groups are synchronised, and the tournament divisions built
                            // from their weight ranges are added or removed to match.
                            UpdateWeightCategories(model, context, existingTournament);
                        }
                    }

                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    GetErrorAndRollback(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds tournament divisions for every weight group of the model and saves them in one
        /// call. No lookup is made for divisions that already exist, so each call adds a full set
        /// of new rows.
        /// </summary>
        public static void PopulateWeightCategories(Tournament model)
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    foreach (WeightCategory category in model.WeightCategories)
                    {
                        AddTournamentCategories(model, context, category);
                    }

                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    GetErrorAndRollback(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates one tournament division per weight pair parsed from the group's WeightRange
        /// string. The pair's Key becomes MinWeight and its Value becomes MaxWeight. For example,
        /// pairs (0,50) and (50,60) give two divisions that share the group's name, gender and ages
        /// but have those two weight bounds. The rows are added to the context only; the caller
        /// saves them.
        /// </summary>
        private static void AddTournamentCategories(Tournament model, TournamentContext context, WeightCategory category)
        {
            List<KeyValuePair<int, int>> weights = GlobalHelper.GetWeightRangeFromString(category.WeightRange);
            foreach (KeyValuePair<int, int> weight in weights)
            {
                // Each division links back to its group through WeightCategoryId.
                // UpdateWeightCategories uses that link, together with the bounds, to find
                // divisions again later.
                context.TournamentCategories.Add(new TournamentCategoryEntity()
                {
                    Id = Guid.NewGuid(),
                    TournamentId = model.Id,
                    Name = category.Name,
                    Gender = category.Gender,
                    AgeCategory = category.AgeCategory,
                    MinAge = category.MinAge,
                    MaxAge = category.MaxAge,
                    MinWeight = weight.Key,
                    MaxWeight = weight.Value,
                    ExecutionSchema = EnumHelper.GetEnumValue<ExecutionSchema>(model.TournamentType),
                    WeightCategoryId = category.Id
                });
            }
        }

        #region Team

        /// <summary>
        /// Adds one team to an existing tournament and returns the team as read back from the
        /// database. When no tournament has the team's TournamentId, nothing is added, but the
        /// read-back still happens.
        /// </summary>
        public static Team ImportTeam(Team model)
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    TournamentEntity tournament = context.Tournaments.Where(t => t.Id == model.TournamentId).SingleOrDefault();
                    if (tournament != null)
                    {
                        TeamEntity teamEntity = TeamConverter.ToServer(model);
                        // The foreign key is set from the loaded tournament, so the stored team
                        // always points at a tournament that exists.
                        teamEntity.TournamentId = tournament.Id;

                        tournament.Teams.Add(teamEntity);
                    }
                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Unlike the other public methods, the exception is not rethrown here. After a
                    // failure the method still goes on to the read-back below.
                    GetErrorAndRollback(ex);
                }

                // The team is read back by the model's Id. If no row has that Id, ToClient is
                // passed null.
                return TeamConverter.ToClient(context.Teams.Where(t => t.Id == model.Id).SingleOrDefault());
            }
        }

        #endregion

        #region Import

        #region New

        /// <summary>
        /// Converts a new tournament model into an entity graph and queues it for insert. The call
        /// order matters: judge titles must be added before AddMainJudges, because that method
        /// looks up title ids in tournament.JudgeTitles.
        /// </summary>
        private static void ImportNewTournament(Tournament model, TournamentContext context)
        {
            // Every format that is allowed is marked as selected before conversion, so a newly
            // imported tournament starts with all of its allowed formats switched on.
            model.IsFightFormatSelected = model.IsFightFormatAllowed;
            model.IsPatternFormatSelected = model.IsPatternFormatAllowed;
            model.IsPowerBreakingFormatSelected = model.IsPowerBreakingFormatAllowed;
            model.IsSpecialTechniqueFormatSelected = model.IsSpecialTechniqueFormatAllowed;
            TournamentEntity tournament = TournamentConverter.ToServer(model);
            // A model without an Id gets a fresh Guid, so the new row always has a non-empty key.
            if (tournament.Id == Guid.Empty)
            {
                tournament.Id = Guid.NewGuid();
            }
            // AddJudgeTitles also creates the JudgeTitles list when it is null. That is why the
            // FirstOrDefault calls in AddMainJudges can run even when the model has no titles.
            AddJudgeTitles(model, tournament);

            AddTerminationReasons(model, tournament);

            AddWeightCategories(model, tournament);

            AddTeams(model, tournament);

            AddMainJudges(model, tournament);
            
            AddPatternCategories(model, tournament);

            // Sport settings are added to the context directly rather than attached to the
            // tournament graph.
            AddSportSettings(model, context);

            // Adding the root entity queues the whole graph built above for insert: titles,
            // reasons, weight groups, teams, staff and pattern categories.
            context.Tournaments.Add(tournament);
        }

        /// <summary>
        /// Inserts or overwrites the sport settings, looked up by the model's SportId. A new record
        /// is converted and added. A found record has every property that matches by name replaced
        /// with the model's values. When the model carries no SportSettings, nothing happens.
        /// </summary>
        private static void AddSportSettings(Tournament model, TournamentContext context)
        {
            if (model.SportSettings != null)
            {
                SportSettingsEntity sportSettings = context.SportSettings.Where(s => s.Id == model.SportId).FirstOrDefault();
                if (sportSettings == null)
                {
                    sportSettings = SportSettingsConverter.ToServer(model.SportSettings);
                    context.SportSettings.Add(sportSettings);
                }
                else
                {
                    context.SportSettings.Attach(sportSettings);
                    // SetValues copies properties by name from model.SportSettings onto the
                    // tracked entity, and the entity is then saved as modified.
                    context.Entry(sportSettings).CurrentValues.SetValues(model.SportSettings);
                }
            }
        }

        /// <summary>
        /// Creates staff rows for the main judge and the chief secretary. Each row's Roles holds
        /// two judge title ids joined by ';': its own title, then the title with Order 0. For
        /// example, with a main-title id M and an Order-0 id A, the main judge gets "M;A". A
        /// missing title formats as an empty string, giving for example ";A". The Staff list is
        /// replaced rather than extended.
        /// </summary>
        private static void AddMainJudges(Tournament model, TournamentEntity tournament)
        {
            tournament.Staff = new List<TournamentStaffEntity>();

            // Each title is found by its Order value. The first title with a matching Order wins,
            // and the result is null when none matches.
            Guid? judgeTitleId = tournament.JudgeTitles.FirstOrDefault(t => t.Order == (int)SpecialRole.Main)?.Id;
            Guid? appellationJudgeTitleId = tournament.JudgeTitles.FirstOrDefault(t => t.Order == 0)?.Id;
            Guid? headSecretaryTitleId = tournament.JudgeTitles.FirstOrDefault(t => t.Order == (int)SpecialRole.Sec)?.Id;

            if (!string.IsNullOrEmpty(model.MainJudge))
            {
                // ParseFullName returns the last, first and middle name, in that order, as Item1
                // to Item3.
                Tuple<string, string, string> names = GlobalHelper.ParseFullName(model.MainJudge);
                tournament.Staff.Add(new TournamentStaffEntity()
                {
                    Id = Guid.NewGuid(),
                    TournamentId = model.Id,
                    Roles = string.Format("{0};{1}", judgeTitleId, appellationJudgeTitleId),
                    LastName = names.Item1,
                    FirstName = names.Item2,
                    MiddleName = names.Item3
                });
            }

            // The chief secretary is built in the same way as the main judge, but pairs the
            // secretary title id with the Order-0 title id.
            if (!string.IsNullOrEmpty(model.ChiefSecretary))
            {
                Tuple<string, string, string> names = GlobalHelper.ParseFullName(model.ChiefSecretary);
                tournament.Staff.Add(new TournamentStaffEntity()
                {
                    Id = Guid.NewGuid(),
                    TournamentId = model.Id,
                    Roles = string.Format("{0};{1}", headSecretaryTitleId, appellationJudgeTitleId),
                    LastName = names.Item1,
                    FirstName = names.Item2,
                    MiddleName = names.Item3
                });
            }
        }

        /// <summary>
        /// Converts every team of the model and attaches it to the tournament. Before conversion,
        /// each sportsman that has no format assessments is given one active Combat assessment, so
        /// the converted team carries it. Each team's SyncId keeps the model team's Id.
        /// </summary>
        private static void AddTeams(Tournament model, TournamentEntity tournament)
        {
            foreach (Team team in model.Teams)
            {
                // The list is created only inside the loop. With no teams in the model, Teams
                // stays as the converter left it.
                if (tournament.Teams == null) { tournament.Teams = new List<TeamEntity>(); }
                foreach (TeamRepresentitive tr in team.TeamMembers)
                {
                    foreach (Sportsman sportsman in tr.Sportsmen)
                    {
                        // A null assessment list is replaced by an empty one, so the Count check
                        // below also covers sportsmen whose list was never set.
                        if (sportsman.TournamentFormatAssessments == null) { sportsman.TournamentFormatAssessments = new List<TournamentFormatAssessment>(); }
                        if (sportsman.TournamentFormatAssessments.Count == 0)
                        {
                            sportsman.TournamentFormatAssessments.Add(new TournamentFormatAssessment()
                            {
                                Id = Guid.NewGuid(),
                                FormatAssessment = FormatAssessment.Combat,
                                SportsmanId = sportsman.Id,
                                IsActive = true
                            });
                        }
                    }
                }
                TeamEntity teamEntity = TeamConverter.ToServer(team);
                teamEntity.TournamentId = tournament.Id;
                // SyncId records the model team's Id on the stored team.
                teamEntity.SyncId = team.Id;
                tournament.Teams.Add(teamEntity);
            }
        }

        /// <summary>
        /// Converts each weight group and keeps the model's Id. Tournament divisions and later
        /// updates match the group by that Id.
        /// </summary>
        private static void AddWeightCategories(Tournament model, TournamentEntity tournament)
        {
            foreach (WeightCategory category in model.WeightCategories)
            {
                if (tournament.WeightCategories == null) { tournament.WeightCategories = new List<WeightCategoryEntity>(); }
                WeightCategoryEntity categoryEntity = WeightCategoryConverter.ToServer(category);
                categoryEntity.Id = category.Id;
                categoryEntity.TournamentId = tournament.Id;
                tournament.WeightCategories.Add(categoryEntity);
            }
        }
        
        /// <summary>
        /// Converts each pattern category and keeps its model Id, linking it to the tournament
        /// through TournamentId.
        /// </summary>
        private static void AddPatternCategories(Tournament model, TournamentEntity tournament)
        {
            foreach (PatternCategory category in model.PatternCategories)
            {
                if (tournament.TournamentPatternCategories == null) { tournament.TournamentPatternCategories = new List<TournamentPatternCategoryEntity>(); }
                TournamentPatternCategoryEntity categoryEntity = TournamentPatternCategoryConverter.ToServer(category);
                categoryEntity.Id = category.Id;
                categoryEntity.TournamentId = tournament.Id;
                tournament.TournamentPatternCategories.Add(categoryEntity);
            }
        }

        /// <summary>
        /// Converts each termination reason and keeps its model Id. UpdateTerminationReasons
        /// compares against these ids on later updates.
        /// </summary>
        private static void AddTerminationReasons(Tournament model, TournamentEntity tournament)
        {
            foreach (TerminationReason reason in model.TerminationReasons)
            {
                if(tournament.TerminationReasons == null) { tournament.TerminationReasons = new List<TerminationReasonEntity>(); }
                TerminationReasonEntity reasonEntity = TerminationReasonConverter.ToServer(reason);
                reasonEntity.TournamentId = tournament.Id;
                reasonEntity.Id = reason.Id;
                tournament.TerminationReasons.Add(reasonEntity);
            }
        }

        /// <summary>
        /// Converts each judge title and keeps its model Id. The list is created even when the
        /// model has no titles, which AddMainJudges relies on.
        /// </summary>
        private static void AddJudgeTitles(Tournament model, TournamentEntity tournament)
        {
            if (tournament.JudgeTitles == null) { tournament.JudgeTitles = new List<JudgeTitleEntity>(); }
            foreach (JudgeTitle jt in model.JudgeTitles)
            {
                JudgeTitleEntity judgeTitle = JudgeTitleConverter.ToServer(jt);
                judgeTitle.Id = jt.Id;
                judgeTitle.TournamentId = tournament.Id;
                tournament.JudgeTitles.Add(judgeTitle);
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Refreshes the tournament's own values from the model. Permissions are set through
        /// SetPermissions first. SetValues then copies only properties whose names match between
        /// model and entity; navigation collections are not copied.
        /// </summary>
        private static void UpdateTournamentInfo(Tournament model, TournamentContext context, TournamentEntity entity)
        {
            context.Tournaments.Attach(entity);
            entity.SetPermissions(model.TournamentPermissions);
            context.Entry(entity).CurrentValues.SetValues(model);
        }
             
        /// <summary>
        /// Adds teams whose Id is not found in the database. Teams that are found are left
        /// untouched, and no stored team is ever removed here.
        /// </summary>
        private static void UpdateTeams(Tournament model, TournamentContext context, TournamentEntity entity)
        {
            foreach (Team childTeam in model.Teams)
            {
                TeamEntity existing = context.Teams.Where(c => c.Id == childTeam.Id).SingleOrDefault();
                if (existing == null)
                {
                    TeamEntity teamEntity = TeamConverter.ToServer(childTeam);
                    entity.Teams.Add(teamEntity);
                }
            }
        }

        private static void UpdateTeamMembers(Team model, TournamentContext context, TeamEntity entity, TournamentEntity tournament)
        {
            foreach (TeamRepresentitive childTeamMember in model.TeamMembers)
            {
                TeamRepresentitiveEntity existing = context.TeamRepresentitives.Where(c => c.Id == childTeamMember.Id).SingleOrDefault();
                if (existing != null)
                {
                    context.TeamRepresentitives.Attach(existing);
                    context.Entry(existing).CurrentValues.SetValues(childTeamMember);
                    UpdateSportsman(childTeamMember, context, existing, tournament);
                }
                else
                {
                    TeamRepresentitiveEntity teamMemberEntity = TeamMemberConverter.ToServer(childTeamMember);
                    entity.TeamMembers.Add(teamMemberEntity);
                }
            }
        }

        private static void UpdateSportsman(TeamRepresentitive model, TournamentContext context, TeamRepresentitiveEntity entity, TournamentEntity tournament)
        {
            List<Guid> deletedIds = context.ChangeTracker.Entries<TournamentCategoryEntity>()
                .Where(e => e.State == EntityState.Deleted)
                .Select(e => e.Entity.Id)
                .ToList();

            foreach (Sportsman childSportsman in model.Sportsmen)
            {
                Guid? tournamentCategory;
                SportsmanEntity existingSportsman = context.Sportsmen.Where(c => c.Id == childSportsman.Id).SingleOrDefault();
                if (existingSportsman != null)
                {
                    if (context.TournamentCategories.Any(c => c.Id == existingSportsman.TournamentCategoryId))
                    {
                        int sportsmanAge = GlobalHelper.CalculateAge(existingSportsman.DateOfBirth, tournament.StartDate, tournament.YearBasedAge);
                        tournamentCategory = context.TournamentCategories
                            .Where(c => !deletedIds.Contains(c.Id))
                            .FirstOrDefault(c =>
                                    (c.Gender == Gender.Mixed || c.Gender == childSportsman.Gender) &&
                                    c.MaxAge >= sportsmanAge &&
                                    c.MinAge <= sportsmanAge &&
                                    c.MinWeight < childSportsman.CurrentWeight &&
                                    c.MaxWeight >= childSportsman.CurrentWeight
                                    )?.Id;

                        if (tournamentCategory != null)
                        {
                            if (tournamentCategory == existingSportsman.TournamentCategoryId)
                            {
                                childSportsman.TournamentCategoryId = existingSportsman.TournamentCategoryId;
                            }
                        }
                    }
                    
                    context.Sportsmen.Attach(existingSportsman);
                    childSportsman.Confirmed = existingSportsman.Confirmed;
                    childSportsman.IsMovedToCategory = existingSportsman.IsMovedToCategory;
                    context.Entry(existingSportsman).CurrentValues.SetValues(childSportsman);
                    if (existingSportsman.TournamentCategoryId == null)
                    {
                        existingSportsman.Confirmed = false;
                    }
                }
                else
                {
                    SportsmanEntity sportsmanEntity = SportsmanConverter.ToServer(childSportsman);
                    entity.Sportsmen.Add(sportsmanEntity);
                }
            }
        }

        private static void UpdateMainJudges(Tournament model, TournamentContext context, TournamentEntity entity)
        {
            if (entity.Staff == null)
            {
                entity.Staff = new List<TournamentStaffEntity>();
            }
            TournamentStaffEntity existingMainJudge = entity.Staff.FirstOrDefault(s => s.Roles.Contains(GroundJuryStatus.MainJudge.ToString()));
            TournamentStaffEntity existingHeadSecretary = entity.Staff.FirstOrDefault(s => s.Roles.Contains(GroundJuryStatus.ChiefSecretary.ToString()));
            Tuple<string, string, string> newMainJudgeNames = GlobalHelper.ParseFullName(model.MainJudge);
            Tuple<string, string, string> newHeadSecretaryNames = GlobalHelper.ParseFullName(model.ChiefSecretary);

            if (!string.IsNullOrEmpty(newMainJudgeNames.Item1))
            {
                if (existingMainJudge != null)
                {
                    existingMainJudge.LastName = newMainJudgeNames.Item1;
                    existingMainJudge.FirstName = newMainJudgeNames.Item2;
                    existingMainJudge.MiddleName = newMainJudgeNames.Item3;
                    existingMainJudge.Roles = string.Format("{0};{1}", GroundJuryStatus.MainJudge, GroundJuryStatus.AppelationJury);
                }
                else
                {
                    entity.Staff.Add(new TournamentStaffEntity()
                    {
                        Id = Guid.NewGuid(),
                        TournamentId = model.Id,
                        Roles = string.Format("{0};{1}", GroundJuryStatus.MainJudge, GroundJuryStatus.AppelationJury),
                        LastName = newMainJudgeNames.Item1,
                        FirstName = newMainJudgeNames.Item2,
                        MiddleName = newMainJudgeNames.Item3
                    });
                }
            }
            if (!string.IsNullOrEmpty(newHeadSecretaryNames.Item1))
            {
                if (existingHeadSecretary != null)
                {
                    existingHeadSecretary.LastName = newHeadSecretaryNames.Item1;
                    existingHeadSecretary.FirstName = newHeadSecretaryNames.Item2;
                    existingHeadSecretary.MiddleName = newHeadSecretaryNames.Item3;
                    existingHeadSecretary.Roles = string.Format("{0};{1}", GroundJuryStatus.ChiefSecretary, GroundJuryStatus.AppelationJury);
                }
                else
                {
                    entity.Staff.Add(new TournamentStaffEntity()
                    {
                        Id = Guid.NewGuid(),
                        TournamentId = model.Id,
                        Roles = string.Format("{0};{1}", GroundJuryStatus.ChiefSecretary, GroundJuryStatus.AppelationJury),
                        LastName = newHeadSecretaryNames.Item1,
                        FirstName = newHeadSecretaryNames.Item2,
                        MiddleName = newHeadSecretaryNames.Item3
                    });
                }
            }           
        }

        /// <summary>
        /// Synchronises termination reasons with the model in two passes. First, stored reasons
        /// whose Id is absent from the model are deleted. Then each model reason is either copied
        /// onto its stored match or inserted. For example, with stored A and C and model A and B: C
        /// is deleted, A is overwritten, and B is inserted under a new Guid.
        /// </summary>
        private static void UpdateTerminationReasons(Tournament model, TournamentContext context, TournamentEntity entity)
        {
            // The reasons are copied into a list first, so the loop does not run over a collection
            // that the removals may change.
            foreach (TerminationReasonEntity existingChild in entity.TerminationReasons.Where(t => t.TournamentId == entity.Id).ToList())
            {
                if (!model.TerminationReasons.Any(c => c.Id == existingChild.Id))
                {
                    context.TerminationReasons.Remove(existingChild);
                }
            }

            foreach (TerminationReason childModel in model.TerminationReasons)
            {
                // The match needs both this tournament's Id and the reason's Id, so a reason with
                // the same Id under another tournament is treated as new.
                TerminationReasonEntity existing = context.TerminationReasons.Where(c => c.TournamentId == entity.Id && c.Id == childModel.Id).SingleOrDefault();
                if (existing != null)
                {
                    context.TerminationReasons.Attach(existing);
                    // The stored TournamentId is put on the model before SetValues, so the copy
                    // keeps the row under its tournament.
                    childModel.TournamentId = existing.TournamentId;
                    context.Entry(existing).CurrentValues.SetValues(childModel);
                }
                else
                {
                    TerminationReasonEntity terminationReasonEntity = TerminationReasonConverter.ToServer(childModel);
                    // A new reason always gets a fresh Guid rather than the model's Id, unlike on
                    // import.
                    terminationReasonEntity.Id = Guid.NewGuid();
                    terminationReasonEntity.TournamentId = entity.Id;
                    entity.TerminationReasons.Add(terminationReasonEntity);
                }
            }
        }

        /// <summary>
        /// Synchronises judge titles the same way as termination reasons. Stored titles missing
        /// from the model are deleted, matches are overwritten, and the rest are inserted under
        /// fresh Guids.
        /// </summary>
        private static void UpdateJudgeTitles(Tournament model, TournamentContext context, TournamentEntity entity)
        {
            foreach (JudgeTitleEntity existingChild in entity.JudgeTitles.Where(t => t.TournamentId == entity.Id).ToList())
            {
                if (!model.JudgeTitles.Any(c => c.Id == existingChild.Id))
                {
                    context.JudgeTitles.Remove(existingChild);
                }
            }

            foreach (JudgeTitle childModel in model.JudgeTitles)
            {
                JudgeTitleEntity existing = context.JudgeTitles.Where(c => c.TournamentId == entity.Id && c.Id == childModel.Id).SingleOrDefault();
                if (existing != null)
                {
                    context.JudgeTitles.Attach(existing);
                    // Keeping the stored TournamentId on the model stops SetValues from moving the
                    // title to another tournament.
                    childModel.TournamentId = existing.TournamentId;
                    context.Entry(existing).CurrentValues.SetValues(childModel);
                }
                else
                {
                    JudgeTitleEntity judgeTitleEntity = JudgeTitleConverter.ToServer(childModel);
                    judgeTitleEntity.Id = Guid.NewGuid();
                    judgeTitleEntity.TournamentId = entity.Id;
                    entity.JudgeTitles.Add(judgeTitleEntity);
                }
            }
        }

        /// <summary>
        /// Synchronises weight groups and the tournament divisions built from their weight ranges.
        /// Groups missing from the model are deleted together with their divisions, after their
        /// athletes are released. Groups still present have their weight pairs compared, old
        /// against new. For example, old (0,50),(50,60) against new (0,50),(50,65): the (50,60)
        /// division is removed, a (50,65) division is added, and the (0,50) division, with its
        /// athletes, stays.
        /// </summary>
        private static void UpdateWeightCategories(Tournament model, TournamentContext context, TournamentEntity entity)
        {
            // The target ids are collected once, so each stored group can be checked with a plain
            // Contains.
            List<Guid> targetCategoryIds = model.WeightCategories.Select(c => c.Id).ToList();

            //Delete unwanted categories
            foreach (WeightCategoryEntity existingChild in entity.WeightCategories.Where(t => t.TournamentId == entity.Id).ToList())
            {
                if (!targetCategoryIds.Contains(existingChild.Id))
                {
                    List<TournamentCategoryEntity> tournamentCategories = context.TournamentCategories.Where(c => c.WeightCategoryId == existingChild.Id).ToList();
                    // Athletes are released before their divisions are removed, so no sportsman
                    // still points at a deleted division.
                    UnBoundAthletes(context, tournamentCategories);
                    foreach (TournamentCategoryEntity category in tournamentCategories)
                    {
                        context.TournamentCategories.Remove(category);
                    }
                    // The group itself is removed only after all of its divisions have been queued
                    // for deletion.
                    context.WeightCategories.Remove(existingChild);
                }
            }

            foreach (WeightCategory childModel in model.WeightCategories)
            {
                WeightCategoryEntity existing = context.WeightCategories.Where(c => c.TournamentId == entity.Id && c.Id == childModel.Id).SingleOrDefault();
                //Update/Delete Tournament categories based on weight groups
                if (existing != null)
                {
                    context.WeightCategories.Attach(existing);
                    // The stored TournamentId is copied to the model so that the final SetValues
                    // keeps the group under its tournament.
                    childModel.TournamentId = existing.TournamentId;

                    List<KeyValuePair<int, int>> weightsNew = GlobalHelper.GetWeightRangeFromString(childModel.WeightRange);
                    // The old pairs come from the stored WeightRange. They must be read before
                    // SetValues below overwrites that value.
                    List<KeyValuePair<int, int>> weightsOld = GlobalHelper.GetWeightRangeFromString(existing.WeightRange);

                    //Delete unwanted
                    foreach (KeyValuePair<int, int> targetItem in weightsOld)
                    {
                        bool keepItem = false;
                        foreach (KeyValuePair<int, int> newItem in weightsNew)
                        {
                            // Pairs are equal only when both bounds match, so changing either
                            // bound counts as removing one division and adding another.
                            if (newItem.Key == targetItem.Key && newItem.Value == targetItem.Value)
                            {
                                keepItem = true;
                                break;
                            }
                        }
                        if (!keepItem)
                        {
                            // The division is found by the group's stored fields and its bounds
                            // rather than by id, and only the first match is removed. A duplicate
                            // with the same bounds would stay in place.
                            TournamentCategoryEntity categoryToDelete = context.TournamentCategories.Where(c => c.WeightCategoryId == existing.Id && c.Name == existing.Name && c.Gender == existing.Gender && c.MinAge == existing.MinAge && c.MaxAge == existing.MaxAge && c.MinWeight == targetItem.Key && c.MaxWeight == targetItem.Value).FirstOrDefault();
                            if (categoryToDelete != null)
                            {
                                // Every sportsman in the removed division is released. Its
                                // category link, moved flag, place, fights and wins are reset, so
                                // results from the old division do not carry over.
                                foreach (SportsmanEntity sportsman in context.Sportsmen.Where(s => s.TournamentCategoryId == categoryToDelete.Id))
                                {
                                    context.Sportsmen.Attach(sportsman);
                                    sportsman.TournamentCategoryId = null;
                                    sportsman.TournamentCategory = null;
                                    sportsman.IsMovedToCategory = false;
                                    sportsman.PlaceInCategory = 0;
                                    sportsman.PlaceAlfaNumeric = string.Empty;
                                    sportsman.Fights = 0;
                                    sportsman.Wins = 0;
                                }
                                context.TournamentCategories.Remove(categoryToDelete);
                            }
                        }
                    }

                    //Add new
                    foreach (KeyValuePair<int, int> newItem in weightsNew)
                    {
                        bool keepItem = false;
                        foreach (KeyValuePair<int, int> oldItem in weightsOld)
                        {
                            if (newItem.Key == oldItem.Key && newItem.Value == oldItem.Value)
                            {
                                keepItem = true;
                                break;
                            }
                        }
                        if (!keepItem)
                        {
                            context.TournamentCategories.Add(new TournamentCategoryEntity()
                            {
                                Id = Guid.NewGuid(),
                                TournamentId = model.Id,
                                Name = childModel.Name,
                                Gender = childModel.Gender,
                                AgeCategory = childModel.AgeCategory,
                                MinAge = childModel.MinAge,
                                MaxAge = childModel.MaxAge,
                                MinWeight = newItem.Key,
                                MaxWeight = newItem.Value,
                                ExecutionSchema = EnumHelper.GetEnumValue<ExecutionSchema>(model.TournamentType),
                                WeightCategoryId = childModel.Id
                            });
                        }
                    }

                    // The group's values are copied last. The division lookup above still needs
                    // the stored Name, Gender and ages, and the pair comparison needs the old
                    // WeightRange.
                    context.Entry(existing).CurrentValues.SetValues(childModel);
                }
                else
                {
                    WeightCategoryEntity weightCategoryEntity = WeightCategoryConverter.ToServer(childModel);
                    // The model's id is kept, as on import: the divisions added below refer to it,
                    // and the next update finds the group by it.
                    weightCategoryEntity.Id = childModel.Id;
                    weightCategoryEntity.TournamentId = entity.Id;
                    entity.WeightCategories.Add(weightCategoryEntity);

                    // A brand-new group gets divisions for every pair in its range at once.
                    AddTournamentCategories(model, context, childModel);
                }
            }
        }

        /// <summary>
        /// Releases every sportsman assigned to any of the given divisions. Each one gets the same
        /// reset as when a single division is removed: no category, not moved, place 0, empty
        /// alphanumeric place, and zero fights and wins.
        /// </summary>
        private static void UnBoundAthletes(TournamentContext context, List<TournamentCategoryEntity> categories)
        {
            IEnumerable<Guid> tournamentCategories = categories.Select(c => c.Id);
            if (tournamentCategories != null)
            {
                // Contains over the id list becomes one query for all the divisions. The null
                // check on TournamentCategoryId comes first because .Value is read on it.
                foreach (SportsmanEntity sportsman in context.Sportsmen.Where(s => s.TournamentCategoryId != null && tournamentCategories.Contains(s.TournamentCategoryId.Value)))
                {
                    context.Sportsmen.Attach(sportsman);
                    sportsman.TournamentCategoryId = null;
                    sportsman.TournamentCategory = null;
                    sportsman.IsMovedToCategory = false;
                    sportsman.PlaceInCategory = 0;
                    sportsman.PlaceAlfaNumeric = string.Empty;
                    sportsman.Fights = 0;
                    sportsman.Wins = 0;
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Only validation errors are reported and undone; the exception itself is left to the caller.
        /// Added entries are detached, modified ones are restored to their original values, and
        /// deleted ones are marked unchanged.
        /// </summary>
        private static void GetErrorAndRollback(Exception ex)
        {
            if (ex is DbEntityValidationException)
            {
                // Each validation entry is handled on its own. Its messages are printed, and then
                // its tracked change is undone according to its state.
                foreach (var eve in ((DbEntityValidationException)ex).EntityValidationErrors)
                {
                    var entry = eve.Entry;
                    string entityTypeName = entry.Entity.GetType().Name;
                    // Each message reads like "Error 'msg' occurred in TeamEntity at Name": the
                    // validation text, the entity's type name and the property.
                    foreach (string error in eve.ValidationErrors.Select(subItem => "Error '" + subItem.ErrorMessage + "' occurred in " + entityTypeName + " at " + subItem.PropertyName))
                    {
                        System.Console.WriteLine(error);
                    }
                    switch (entry.State)
                    {
                        case EntityState.Added:
                            // A detached entry drops out of the context, so a later save would not
                            // insert it.
                            entry.State = EntityState.Detached;
                            break;
                        case EntityState.Modified:
                            // The original values are copied back before the entry is marked
                            // Unchanged. Otherwise the entity would keep its edited values in
                            // memory while being tracked as unchanged.
                            entry.CurrentValues.SetValues(entry.OriginalValues);
                            entry.State = EntityState.Unchanged;
                            break;
                        case EntityState.Deleted:
                            // Marking a deleted entry as Unchanged cancels the pending delete.
                            entry.State = EntityState.Unchanged;
                            break;
                        case EntityState.Detached:
                            break;
                        case EntityState.Unchanged:
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
