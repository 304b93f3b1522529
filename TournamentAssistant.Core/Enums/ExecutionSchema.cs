/*
 * Ways a category's contest can be run, stored as a byte and carrying Russian Description labels
 * for display. There is no value 4, so the numbers jump from 3 to 5.
 */
using System.ComponentModel;

namespace TournamentAssistant.Core.Enums
{
    public enum ExecutionSchema : byte
    {
        [Description("Олимпийская система (одно 3-е место)")]
        SingleEliminationOneThirdPlace = 1,

        [Description("Олимпийская система (два 3-х места)")]
        SingleEliminationTwoThirdPlaces = 2,

        [Description("Поединки по круговой системе")]
        RoundRobin = 3,

        [Description("Олимпийская система с утешением от финалистов")]
        СonsolationFromFinalists = 5,

        [Description("Олимпийская система с утешением от полуфиналистов")]
        СonsolationFromSemiFinalists = 6
    }
}
