/*
 * Plain data holder pairing a category Guid with its name; both are settable.
 */
using System;

namespace TournamentAssistant.App.ViewModel
{
    public class AvailableCategory
    {
        public Guid Id { get; set; }
        public String Name { get; set; }
    }
}
