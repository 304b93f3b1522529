/*
 * Elimination schemes stored as a byte with Description labels. Names and numbers 1, 2, 5 and 6
 * match the same members of ExecutionSchema, which adds RoundRobin as 3.
 */
using System.ComponentModel;

namespace TournamentAssistant.Core.Enums
{
    public enum TournamentType : byte
    {
        [Description("Олимпийская система с выбыванием после 1-го поражения (одно 3-е место)")]
        SingleEliminationOneThirdPlace = 1,

        [Description("Олимпийская система с выбыванием после 1-го поражения (два 3-х места)")]
        SingleEliminationTwoThirdPlaces = 2,

        [Description("Олимпийская система с утешением от финалистов")]
        СonsolationFromFinalists = 5,

        [Description("Олимпийская система с утешением от полуфиналистов")]
        СonsolationFromSemiFinalists = 6
    }
}
