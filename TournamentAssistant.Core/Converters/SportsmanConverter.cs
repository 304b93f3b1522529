/*
 * Converts a sportsman between the client Sportsman, the stored SportsmanEntity and the
 * ExtandedSportsman view. Matching properties are copied with ValueInjecter, and the tournament
 * format assessment lists are then rebuilt by hand, because their element types differ on each
 * side and InjectFrom does not copy them.
 */
using Omu.ValueInjecter;
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class SportsmanConverter
    {
        public static SportsmanEntity ToServer(Sportsman from)
        {          
            
            var toReturn = new SportsmanEntity();
            toReturn.InjectFrom(from);
            toReturn.TournamentFormatAssessments = new List<TournamentFormatAssessmentEntity>();
            if (from.TournamentFormatAssessments != null)
                foreach (var assessment in from.TournamentFormatAssessments)
                {
                    // The client assessments are changed in place: on every save each one gets a
                    // fresh Id and is tied to the sportsman's Id before it is copied into a new
                    // entity.
                    assessment.Id = Guid.NewGuid();
                    assessment.SportsmanId = from.Id;
                    var server = new TournamentFormatAssessmentEntity();
                    server.InjectFrom(assessment);
                    toReturn.TournamentFormatAssessments.Add(server);
                }

            return toReturn;
        }

        public static Sportsman ToClient(SportsmanEntity from)
        {
            // The entity itself is edited before copying. TrimStart runs before Trim, so "..name "
            // becomes "name", while " .name" keeps its dot and becomes ".name".
            if (from != null && from.LastName != null)
                from.LastName = from.LastName.TrimStart('.').Trim();
            var toReturn = new Sportsman();

            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);

            if (from.TournamentFormatAssessments != null)
                foreach (var assessment in from.TournamentFormatAssessments)
                {
                    TournamentFormatAssessment toAssessment = new TournamentFormatAssessment();
                    toAssessment.InjectFrom(assessment);
                    toReturn.TournamentFormatAssessments.Add(toAssessment);
                }

            return toReturn;
        }

        public static ExtandedSportsman ToExtandedClient(Sportsman from)
        {
            var toReturn = new ExtandedSportsman();

            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);
            return toReturn;
        }
    }
}
