/*
 * Pairs a tournament id with the list of per-person rows from the reporting models.
 */
using TournamentAssistant.Core.Reporting.Models;
using System;
using System.Collections.Generic;

namespace TournamentAssistant.Core.Models
{
    public class TournamentResultModel
    {
        public Guid TournamentId { get; set; }
        public List<TournamentPeopleModel> People { get; set; }
    }
}
