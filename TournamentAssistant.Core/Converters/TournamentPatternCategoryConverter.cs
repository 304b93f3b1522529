/*
 * Converts a pattern category between the stored TournamentPatternCategoryEntity and the client
 * PatternCategory. ToServer and ToClient are plain property copies, and ToClient also adds the
 * category's people as Sportsman models. ToExtendedClient additionally builds the display data for
 * one of two competition forms: bracket data deserialized from the entity's stored Main and
 * ExtraRounds, or a table of rounds with short athlete rows. The table form reads each athlete's
 * Coach and Coach.Team, so those must be loaded before the call.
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
    public class TournamentPatternCategoryConverter
    {
        public static TournamentPatternCategoryEntity ToServer(PatternCategory from)
        {
            var toReturn = new TournamentPatternCategoryEntity();
            // Unlike ToClient, no child list is rebuilt here.
            toReturn.InjectFrom(from);
            return toReturn;
        }

        public static PatternCategory ToClient(TournamentPatternCategoryEntity from)
        {
            var toReturn = new PatternCategory();

            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);

            toReturn.People = new List<Sportsman>();

            if (from.People != null)
                foreach (var item in from.People)
                {
                    var sportsman = new Sportsman();
                    sportsman.InjectFrom(item);
                    toReturn.People.Add(sportsman);
                }

            return toReturn;
        }

        public static PatternCategory ToExtendedClient(TournamentPatternCategoryEntity from)
        {
            // A null entity yields an empty PatternCategory, with neither BracketsInfo nor
            // TableFormatInfo built.
            var toReturn = new PatternCategory();

            if (from == null)
                return toReturn;

            toReturn.InjectFrom(from);

            

            // IsBracketsExecutionType picks the form: true fills BracketsInfo and false fills
            // TableFormatInfo. The other one is left as InjectFrom left it.
            if (from.IsBracketsExecutionType)
            {
                // Main and ExtraRounds are stored serialized on the entity, and BracketsHelper
                // turns them back into bracket objects.
                var bracketsInfo = new BracketsInfo()
                {
                    TournamentCategoryId = from.Id,
                    ExecutionSchema = from.ExecutionSchema,
                    Main = BracketsHelper.GetDeSerializedBrackets(from.Main),
                    ExtraRounds = BracketsHelper.GetDeSerializedExtraRounds(from.ExtraRounds)
                };

                // Without people, BracketsInfo keeps the brackets with no athlete rows.
                if(from.People!=null)
                {
                    bracketsInfo.SportsmenInfo = new List<ShortSportsmanInfo>();
                    foreach (var itemSports in from.People)
                    {
                        // Names are built with an empty middle name, and the weight goes through
                        // GetWeightString. The stored ContiniousNumber is passed on as
                        // ContinuousNumber.
                        var shortInfo = new ShortSportsmanInfo()
                        {
                            Id = itemSports.Id,
                            Name = GlobalHelper.GetFullName(itemSports.FirstName, string.Empty, itemSports.LastName),
                            Weight = GlobalHelper.GetWeightString(itemSports.CurrentWeight,true),
                            SortitionNumber = itemSports.SortitionNumber,
                            ManualSortition = itemSports.ManualSortition,
                            Fights = itemSports.Fights,
                            Wins = itemSports.Wins,
                            Score = itemSports.Score,
                            PatternWins = itemSports.PatternWins,
                            PatternFights = itemSports.PatternFights,
                            PatternScore = itemSports.PatternScore,
                            Rang = itemSports.Rang,
                            SubRang = itemSports.SubRang,
                            ContinuousNumber = itemSports.ContiniousNumber
                        };
                        bracketsInfo.SportsmenInfo.Add(shortInfo);
                    }                    
                }

                toReturn.BracketsInfo = bracketsInfo;
            }
            else
            {
                // TableFormatInfo always carries a non-null Rounds list, and the code below adds
                // at least one round to it.
                var tableFormatInfo = new Models.TableFormatCompetitionInfo()
                {
                    TournamentCategoryId = from.Id,
                    Rounds = new List<CompetitionRound>()
                };
                // Round data is used only when at least one round exists; a null or empty Rounds
                // list falls back to the people list below.
                if (from.Rounds != null && from.Rounds.Count > 0)
                {
                    // Rounds are numbered from 1 in the order the entity lists them, so three
                    // stored rounds become RoundNumber 1, 2 and 3.
                    int i = 1;
                    foreach(var round in from.Rounds)
                    {
                        var competitionRound = new CompetitionRound() { 
                            RoundNumber = i, 
                            Athletes = new List<ShortSportsmanInfo>()                            
                        };
                        i++;
                        foreach (var athlete in round.Athletes)
                        {
                            // Team, coach and city come through athlete.Coach and
                            // athlete.Coach.Team. Place is the athlete's stored
                            // PlaceInPatternCategory.
                            competitionRound.Athletes.Add(new ShortSportsmanInfo() { 
                                Id = athlete.Id,
                                Name = GlobalHelper.GetFullName(athlete.FirstName, string.Empty, athlete.LastName),
                                SortitionNumber = athlete.SortitionNumber,
                                ManualSortition = athlete.ManualSortition,
                                ContinuousNumber = athlete.ContiniousNumber,
                                Team = athlete.Coach.Team.Name,
                                Coach = athlete.Coach.ShortName,
                                City = athlete.Coach.City,
                                Place = athlete.PlaceInPatternCategory,
                                Score = athlete.Score
                            });
                        }
                        tableFormatInfo.Rounds.Add(competitionRound);
                    }
                     
                }
                else
                {
                    // With no stored rounds, all of the category's people go into a single
                    // unscored round numbered 1.
                    var competitionRound = new CompetitionRound() { RoundNumber = 1, Athletes = new List<ShortSportsmanInfo>() };
                    if (from.People != null)
                    foreach (var athlete in from.People)
                    {
                        // Every athlete gets the same Place, the head count: with five people,
                        // each row shows place 5 and score 0.
                        competitionRound.Athletes.Add(new ShortSportsmanInfo()
                        {
                            Id = athlete.Id,
                            Name = GlobalHelper.GetFullName(athlete.FirstName, string.Empty, athlete.LastName),
                            SortitionNumber = athlete.SortitionNumber,
                            ManualSortition = athlete.ManualSortition,
                            ContinuousNumber = athlete.ContiniousNumber,
                            Team = athlete.Coach.Team.Name,
                            Coach = athlete.Coach.ShortName,
                            City = athlete.Coach.City,
                            Place = from.People.Count(),
                            Score = 0.0d
                        });
                    }
                    tableFormatInfo.Rounds.Add(competitionRound);
                }


                toReturn.TableFormatInfo = tableFormatInfo;
            }

            // People is filled in either form, as plain Sportsman copies.
            toReturn.People = new List<Sportsman>();

            if (from.People != null)
                foreach (var item in from.People)
                {
                    var sportsman = new Sportsman();
                    sportsman.InjectFrom(item);
                    toReturn.People.Add(sportsman);
                }

            return toReturn;
        }
    }
}
