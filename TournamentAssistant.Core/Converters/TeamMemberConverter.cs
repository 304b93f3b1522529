/*
 * Converts one team representative, with the representative's sportsmen and statuses, between
 * client model and entity. Sportsmen are copied one level deep with ValueInjecter, without their
 * assessment lists, and statuses go from entity rows to bare MemberStatus values and back.
 */
using Omu.ValueInjecter;
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TeamMemberConverter
    {
        public static TeamRepresentitive ToClient(TeamRepresentitiveEntity from)
        {
            var toReturn = new TeamRepresentitive();

            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);

            toReturn.Sportsmen = new List<Sportsman>();

            if (from.Sportsmen != null)
                foreach (var item in from.Sportsmen)
                {
                    var sportsman = new Sportsman();
                    sportsman.InjectFrom(item);
                    toReturn.Sportsmen.Add(sportsman);
                }
            
            if (from.Statuses != null)
            {
                // A status list is created here only when the entity has status rows. If the
                // entity's Statuses is null, the result keeps the model's default, and an existing
                // list is appended to rather than replaced.
                if(toReturn.Statuses == null)
                    toReturn.Statuses = new List<MemberStatus>();

                foreach(var status in from.Statuses)
                {
                    toReturn.Statuses.Add(status.Status);
                }
            }

            return toReturn;
        }

        public static TeamRepresentitiveEntity ToServer(TeamRepresentitive from)
        {
            var toReturn = new TeamRepresentitiveEntity();
            toReturn.InjectFrom(from);

            toReturn.Sportsmen = new List<SportsmanEntity>();
            // The Id is settled before the statuses are built, because each status row copies it
            // into CoachId. A representative with an empty Id gets a new one here.
            if(toReturn.Id == Guid.Empty)
                toReturn.Id = Guid.NewGuid();

            if (from.Sportsmen != null)
                foreach (var item in from.Sportsmen)
                {
                    // Sportsman entities get only the properties that match by name and type;
                    // assessment lists are not carried over.
                    var sportsman = new SportsmanEntity();
                    sportsman.InjectFrom(item);
                    toReturn.Sportsmen.Add(sportsman);
                }

            toReturn.Statuses = new List<MemberStatusEntity>();

            if (from.Statuses != null)
            {
                foreach (var item in from.Statuses)
                {
                    // Every save creates status rows with new random ids, linked to this
                    // representative's Id.
                    var item_st = new MemberStatusEntity() { 
                        Id = Guid.NewGuid(),
                        CoachId = toReturn.Id,
                        Status = item                       
                    };

                    toReturn.Statuses.Add(item_st);
                }
            }            

            return toReturn;
        }
    }
}
