/*
 * Converts tournament staff between the entity and the client model. The client holds roles as
 * judge-title objects, while the entity stores only their ids in a single string.
 */
using System;
using System.Linq;
using Omu.ValueInjecter;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TournamentStaffConverter
    {
        public static TournamentStaffEntity ToServer(TournamentStaff from)
        {
            var to = new TournamentStaffEntity();
            to.InjectFrom(from);
            // Joins the role ids with ';', so two roles become "id1;id2"; from.Roles must be
            // non-null.
            to.Roles = string.Join(";", from.Roles.Select(r => r.Id).ToArray());
            return to;
        }

        public static TournamentStaff ToClient(TournamentStaffEntity from)
        {
            var to = new TournamentStaff();

            if (from == null) return to;

            to.InjectFrom(from);
            var roleCodes = from.Roles.Split(';').ToList();

            return to;
        }
    }
}
