/*
 * Reads and writes tournament settings, pattern settings, signatures and stamps, teams and team
 * representatives through an Entity Framework context. Each method opens its own TournamentContext
 * in a using block, so no tracked entities carry over from one call to the next. The readers load
 * one row by id, eager-load any related collections they request, and map it to a client model
 * through a converter, or return null when no row matches. The updaters load the stored entity,
 * copy fields from the client model onto it and save. The add-or-update methods treat an empty
 * Guid id as a request to create a new row under its parent.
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

namespace TournamentAssistant.Core.Services
{
    public partial class TournamentService
    {
        public static Tournament GetTournamentSettings(Guid id)
        {
            using (var context = new TournamentContext())
            {
                // Including PatternSettings fills that collection in the same query before
                // conversion. SingleOrDefault returns null when no row has the id and throws if
                // more than one does.
                var tournament = context.Tournaments.Where(t => t.Id == id).Include(t => t.PatternSettings).SingleOrDefault();
                if (tournament != null)
                {
                    return TournamentConverter.ToClient(tournament);
                }
                return null;
            }
        }

        public static Tournament GetTournamentWithStaff(Guid id)
        {
            using (var context = new TournamentContext())
            {
                // Only Staff and JudgeTitles are eager-loaded here; the tournament's other
                // collections are not requested by this query.
                var tournament = context.Tournaments.Where(t => t.Id == id).Include(t => t.Staff).Include(t => t.JudgeTitles).SingleOrDefault();
                if (tournament != null)
                {
                    return TournamentConverter.ToClient(tournament);
                }
                return null;
            }
        }

        public static TeamRepresentitive GetTeamRepresentitive(Guid id)
        {
            using (var context = new TournamentContext())
            {
                var teamMember = context.TeamRepresentitives.Where(t => t.Id == id).SingleOrDefault();
                if (teamMember != null)
                {
                    return TeamMemberConverter.ToClient(teamMember);
                }
                return null;
            }
        }

        public static Team GetTeam(Guid id)
        {
            using (var context = new TournamentContext())
            {
                var team = context.Teams.Where(t => t.Id == id).SingleOrDefault();
                if (team != null)
                {
                    return TeamConverter.ToClient(team);
                }
                return null;
            }
        }

        public static bool UpdateTournamentSettings(Tournament model)
        {
            using (var context = new TournamentContext())
            {
                var tournament = context.Tournaments.Where(t => t.Id == model.Id).SingleOrDefault();
                if (tournament != null)
                {
                    // The entity was just loaded by this same context, so it is already tracked
                    // and change detection sees the values set next.
                    context.Tournaments.Attach(tournament);
                    // SetValues copies the model's properties whose names match the entity's
                    // scalar properties. Navigation collections are left alone, and only values
                    // that differ are written by SaveChanges.
                    context.Entry(tournament).CurrentValues.SetValues(model);
                    context.SaveChanges();
                    return true;
                }
                return false;
            }
        }

        public static bool UpdateSelectedFormats(Guid id, bool fightFormatSelected, bool patternFormatSelected, bool powerBreakingFormatSelected, bool specialTechniqueFormatSelected)
        {
            using (var context = new TournamentContext())
            {
                var tournament = context.Tournaments.Where(t => t.Id == id).SingleOrDefault();
                if (tournament != null)
                {
                    // Only the four format flags change; every other column keeps its stored
                    // value.
                    context.Tournaments.Attach(tournament);
                    tournament.IsFightFormatSelected = fightFormatSelected;
                    tournament.IsPatternFormatSelected = patternFormatSelected;
                    tournament.IsPowerBreakingFormatSelected = powerBreakingFormatSelected;
                    tournament.IsSpecialTechniqueFormatSelected = specialTechniqueFormatSelected;
                    context.SaveChanges();
                    return true;
                }
                return false;
            }
        }

        public static bool AddUpdateTournamentPatternSettings(PatternSettings model)
        {
            using (var context = new TournamentContext())
            {
                try
                {
                    // An empty id marks new pattern settings, which are added to the parent
                    // tournament's collection rather than looked up.
                    if (model.Id == Guid.Empty)
                    {
                        var tournament = context.Tournaments.Include(t => t.PatternSettings).FirstOrDefault(t => t.Id == model.TournamentId);
                        // The id is assigned on the caller's model before conversion, so the
                        // caller's object and the stored row share it.
                        model.Id = Guid.NewGuid();
                        var item = PatternSettingsConverter.ToServer(model);
                        tournament.PatternSettings.Add(item);
                    }
                    else
                    {
                        // If no settings row has this id, nothing is changed, yet the method still
                        // saves and returns true.
                        var item = context.PatternSettings.Where(t => t.Id == model.Id).SingleOrDefault();
                        if (item != null)
                        {
                            context.PatternSettings.Attach(item);                            
                            context.Entry(item).CurrentValues.SetValues(model);
                        }
                    }
                    context.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    // Any exception while loading, converting or saving is swallowed here, and the
                    // caller only sees false.
                    return false;
                }
            }
        }

        public static bool UpdateSignaturesAndStapm(Tournament model)
        {
            using (var context = new TournamentContext())
            {
                var tournament = context.Tournaments.Where(t => t.Id == model.Id).SingleOrDefault();
                if (tournament != null)
                {
                    // Only the signature, stamp and related flag fields are copied. Other
                    // tournament fields in the model are ignored.
                    context.Tournaments.Attach(tournament);
                    tournament.JudgeSignature = model.JudgeSignature;
                    tournament.SecretarySignature = model.SecretarySignature;
                    tournament.Stamp = model.Stamp;
                    tournament.SignaturesAndStampsAreAvailable = model.SignaturesAndStampsAreAvailable;
                    tournament.StampOverSecretarySignature = model.StampOverSecretarySignature;
                    context.SaveChanges();
                    return true;
                }
                return false;
            }
        }

        public static Team AddUpdateTournamentTeam(Team team)
        {
            using (var context = new TournamentContext())
            {
                // newId is the id used to reload the team after saving. In the update branch it is
                // replaced by the existing team.Id.
                var newId = Guid.NewGuid();
                TeamEntity item;
                if (team.Id == Guid.Empty)
                {
                    team.Id = newId;
                    // If no tournament has the given TournamentId, no team is added, even though
                    // team.Id has already been set on the caller's model.
                    var tournament = context.Tournaments.SingleOrDefault(t => t.Id == team.TournamentId);
                    if (tournament != null)
                    {
                        item = TeamConverter.ToServer(team);
                        tournament.Teams.Add(item);
                    }
                }
                else
                {
                    newId = team.Id;
                    item = context.Teams.Where(t => t.Id == team.Id).SingleOrDefault();
                    if (item != null)
                    {
                        context.Teams.Attach(item);
                        context.Entry(item).CurrentValues.SetValues(team);
                    }
                }
                context.SaveChanges();
                // The team is read back after SaveChanges so the result reflects what the database
                // holds rather than the incoming model.
                item = context.Teams.Where(t => t.Id == newId).SingleOrDefault();
                return TeamConverter.ToClient(item);
            }
        }

        public static TeamRepresentitive AddUpdateTeamMember(TeamRepresentitive model)
        {
            using (var context = new TournamentContext())
            {
                var newId = Guid.NewGuid();
                TeamRepresentitiveEntity item;
                if (model.Id == Guid.Empty)
                {
                    model.Id = newId;
                    var team = context.Teams.SingleOrDefault(t => t.Id == model.TeamId);
                    if (team != null)
                    {
                        item = TeamMemberConverter.ToServer(model);
                        team.TeamMembers.Add(item);
                    }
                }
                else
                {
                    newId = model.Id;
                    // Statuses are included so the stored status rows are in the context and can
                    // be deleted below.
                    item = context.TeamRepresentitives.Where(t => t.Id == model.Id).Include(m => m.Statuses).SingleOrDefault();
                    if (item != null)
                    {
                        context.TeamRepresentitives.Attach(item);
                        context.Entry(item).CurrentValues.SetValues(model);
                        // ToList takes a snapshot because removing a status from the DbSet also
                        // removes it from item.Statuses, which would break an enumeration over the
                        // live collection.
                        foreach (var status in item.Statuses.ToList())
                        {
                            context.MemberStatuses.Remove(status);
                        }
                        // Statuses are replaced as a whole rather than merged. For example, stored
                        // {A, B} and model {B, C} delete both old rows and insert two new rows for
                        // B and C with fresh ids. CoachId links each new row to this member.
                        foreach (var state in model.Statuses)
                        {
                            item.Statuses.Add(new MemberStatusEntity { Id = Guid.NewGuid(), CoachId = item.Id, Status = state });
                        }
                    }
                }
                context.SaveChanges();
                // Statuses are included again so the returned representative carries the newly
                // saved status list.
                item = context.TeamRepresentitives.Where(t => t.Id == newId).Include(m => m.Statuses).SingleOrDefault();
                return TeamMemberConverter.ToClient(item);
            }
        }
    }
}
