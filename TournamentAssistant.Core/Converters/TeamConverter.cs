/*
 * Converts a team with its whole tree of representatives, their sportsmen and those sportsmen's
 * tournament format assessments between the client models and the stored entities. Each level is
 * copied with ValueInjecter, and its child list is rebuilt by hand because list element types
 * differ between the two sides. On the way to storage the code also cleans names and writes the
 * foreign keys that link each level to its parent, taking them from the Ids already copied onto
 * the new entities.
 */
using Omu.ValueInjecter;
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TeamConverter
    {
        public static Team ToClient(TeamEntity from)
        {
            var toReturn = new Team();

            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);

            // For a non-null entity, every representative, sportsman, assessment and status list
            // on the result is a new list, empty when the source list is null, so callers can
            // enumerate them without null checks.
            toReturn.TeamMembers = new List<TeamRepresentitive>();

            if(from.TeamMembers != null)
                foreach (var item in from.TeamMembers)
                {
                    var team_member = new TeamRepresentitive();
                    team_member.InjectFrom(item);
                    toReturn.TeamMembers.Add(team_member);

                    team_member.Sportsmen = new List<Sportsman>();

                    if(item.Sportsmen!=null)
                        foreach (var item_sport in item?.Sportsmen)
                        {
                            var sportsman = new Sportsman();
                            sportsman.InjectFrom(item_sport);
                            team_member.Sportsmen.Add(sportsman);

                            sportsman.TournamentFormatAssessments = new List<TournamentFormatAssessment>();

                            if (item_sport.TournamentFormatAssessments != null)
                                foreach (var item_assessment in item_sport.TournamentFormatAssessments)
                                {
                                    var assessment = new TournamentFormatAssessment();
                                    assessment.InjectFrom(item_assessment);
                                    sportsman.TournamentFormatAssessments.Add(assessment);
                                }
                        }

                    // Status rows are flattened to just their MemberStatus values, and the rows'
                    // own ids and links are dropped.
                    team_member.Statuses = new List<Enums.MemberStatus>();
                    if (item.Statuses != null)
                    foreach (var item_status in item?.Statuses)
                    {
                        team_member.Statuses.Add(item_status.Status);
                    }

                }

            return toReturn;
        }

        public static TeamEntity ToServer(Team from)
        {
            // The incoming Team is modified in place. Angle brackets become double quotes, so Club
            // <North> is stored as Club "North".
            from.Name = from.Name.Replace("<","\"").Replace(">", "\"");
            from.ShortName = from.ShortName.Replace("<", "\"").Replace(">", "\"");


            var toReturn = new TeamEntity();
            toReturn.InjectFrom(from);

            toReturn.TeamMembers = new List<TeamRepresentitiveEntity>();

            if (from.TeamMembers != null)
            foreach (var item in from?.TeamMembers)
            {
                item.LastName = item.LastName.TrimStart('.').Trim();
                var team_member = new TeamRepresentitiveEntity();
                team_member.InjectFrom(item);
                // TeamId is the Id that InjectFrom copied from the client team; no new team Id is
                // made here.
                team_member.TeamId = toReturn.Id;
                
                team_member.Statuses = new List<MemberStatusEntity>();
                if (item.Statuses != null)
                foreach (var itemStatus in item.Statuses)
                {
                    // Status rows get a new Id on every conversion and point at the representative
                    // through CoachId.
                    team_member.Statuses.Add(new MemberStatusEntity() { Id=Guid.NewGuid(),CoachId = team_member.Id, Status = itemStatus });
                }
                toReturn.TeamMembers.Add(team_member);

                team_member.Sportsmen = new List<SportsmanEntity>();

                if(item.Sportsmen!=null)
                    foreach (var item_sport in item?.Sportsmen)
                    {
                        item_sport.LastName = item_sport.LastName.TrimStart('.').Trim();
                        var sportsman = new SportsmanEntity();
                        sportsman.InjectFrom(item_sport);
                        // CoachId links the sportsman to the representative's Id, which was copied
                        // from the client.
                        sportsman.CoachId = team_member.Id;

                        sportsman.TournamentFormatAssessments = new List<TournamentFormatAssessmentEntity>();

                        if (item_sport.TournamentFormatAssessments != null)
                        foreach (var item_assessment in item_sport.TournamentFormatAssessments)
                        {
                            var assessment = new TournamentFormatAssessmentEntity();
                            assessment.InjectFrom(item_assessment);
                            // Each assessment gets a fresh Id on every conversion. SportsmanId is
                            // read from the new entity after InjectFrom, so it matches the
                            // sportsman's copied Id.
                            assessment.Id = Guid.NewGuid();
                            assessment.SportsmanId = sportsman.Id;
                            sportsman.TournamentFormatAssessments.Add(assessment);
                        }

                        team_member.Sportsmen.Add(sportsman);
                    }
            }
            return toReturn;
        }
    }
}
