/*
 * Plain data holder pairing a coach Guid with its name; both are settable.
 */
using System;

namespace TournamentAssistant.App.ViewModel
{
    public class AvailableCoach
    {
        public Guid Id { get; set; }
        public String Name { get; set; }
    }
}
