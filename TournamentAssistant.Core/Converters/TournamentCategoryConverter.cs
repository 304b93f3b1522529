/*
 * Converts tournament categories between stored entities and client models. ValueInjecter copies
 * the same-named properties, and the code then fills what that copy cannot: the bracket info, the
 * sportsmen and one level of subcategories. ToServer folds the nested execution schema back onto
 * the entity. ToClient builds a light model with only the bracket id and schema. ToExtendedClient
 * also deserializes the stored brackets and builds a summary row for each sportsman, so it is the
 * one to use when brackets must be shown.
 */
using System.Collections.Generic;
using System.Linq;
using Omu.ValueInjecter;
using TournamentAssistant.Core.Entities;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Converters
{
    public class TournamentCategoryConverter
    {
        /// <summary>
        /// Requires from.BracketsInfo to be non-null, since the execution schema is read from it.
        /// </summary>
        public static TournamentCategoryEntity ToServer(TournamentCategory from)
        {
            var to = new TournamentCategoryEntity();

            to.InjectFrom(from);
            // Set after InjectFrom so the schema taken from BracketsInfo overrides anything the
            // name-based copy wrote.
            to.ExecutionSchema = from.BracketsInfo.ExecutionSchema;

            return to;
        }

        public static TournamentCategory ToClient(TournamentCategoryEntity from)
        {
            var to = new TournamentCategory();

            if (from == null) return to;

            to.InjectFrom(from);
            // Only the category id and execution schema are filled; Main, ExtraRounds and
            // RoundRobin stay unset in this light form.
            to.BracketsInfo = new BracketsInfo() { TournamentCategoryId = from.Id, ExecutionSchema = from.ExecutionSchema };
            // People is always a list here, empty when the entity has no people, so callers can
            // iterate it without a null check.
            to.People = new List<Sportsman>();

            if (from.People != null)
            {
                foreach (var item in from.People)
                {
                    var newItem = new Sportsman();
                    newItem.InjectFrom(item);
                    to.People.Add(newItem);
                }
            }

            to.SubCategories = new List<TournamentCategory>();

            if(from.SubCategories != null)
            {
                // Each subcategory is converted like the parent, but its own subcategories are not
                // walked, so the result is at most two levels deep.
                foreach (var tcat in from.SubCategories)
                {
                    var newtcat = new TournamentCategory();
                    newtcat.InjectFrom(tcat);
                    newtcat.BracketsInfo = new BracketsInfo() { TournamentCategoryId = tcat.Id, ExecutionSchema = tcat.ExecutionSchema };
                    newtcat.People = new List<Sportsman>();

                    if (tcat.People != null)
                    {
                        foreach (var item in tcat.People)
                        {
                            var newItem = new Sportsman();
                            newItem.InjectFrom(item);
                            newtcat.People.Add(newItem);
                        }
                    }

                    to.SubCategories.Add(newtcat);
                }
            }

            return to;
        }

        /// <summary>
        /// Works like ToClient, but BracketsHelper deserializes the bracket data for the category
        /// and for each direct subcategory.
        /// </summary>
        public static TournamentCategory ToExtendedClient(TournamentCategoryEntity from)
        {
            var to = new TournamentCategory();

            if (from == null) return to;          

            to.InjectFrom(from);
            var bracketsInfo = new BracketsInfo()
            {
                TournamentCategoryId = from.Id,
                ExecutionSchema = from.ExecutionSchema,
                Main = BracketsHelper.GetDeSerializedBrackets(from.Main),
                ExtraRounds = BracketsHelper.GetDeSerializedExtraRounds(from.ExtraRounds),
                RoundRobin = BracketsHelper.GetDeSerializedRoundRobin(from.RoundRobin)
            };

            // When the record has no people, BracketsInfo keeps the brackets with no athlete rows.
            if (from.People != null)
            {
                // SportsmenInfo is built only for the top category; no subcategory BracketsInfo
                // gets sportsman rows.
                bracketsInfo.SportsmenInfo = new List<ShortSportsmanInfo>();

                foreach (var sportsman in from.People)
                {
                    // Each summary row joins the first and last name with an empty middle part and
                    // formats the current weight as text; sortition, fight and win values are
                    // copied as they are.
                    var sportsmanInfo = new ShortSportsmanInfo
                    {
                        Id = sportsman.Id,
                        Name = GlobalHelper.GetFullName(sportsman.FirstName, string.Empty, sportsman.LastName),
                        Weight = GlobalHelper.GetWeightString(sportsman.CurrentWeight, true),
                        SortitionNumber = sportsman.SortitionNumber,
                        ManualSortition = sportsman.ManualSortition,
                        Fights = sportsman.Fights,
                        Wins = sportsman.Wins,
                        ContinuousNumber = sportsman.ContiniousNumber
                    };

                    bracketsInfo.SportsmenInfo.Add(sportsmanInfo);
                }
            }

            to.BracketsInfo = bracketsInfo;

            to.People = new List<Sportsman>();

            // People is walked a second time to build the full Sportsman copies, separately from
            // the summary rows above.
            if (from.People != null)
            {
                foreach (var item in from.People)
                {
                    var newItem = new Sportsman();
                    newItem.InjectFrom(item);
                    to.People.Add(newItem);
                }
            }

            to.SubCategories = new List<TournamentCategory>();

            if (from.SubCategories != null)
            {
                foreach (var tcat in from.SubCategories)
                {
                    var newtcat = new TournamentCategory();
                    newtcat.InjectFrom(tcat);
                    // Subcategories get the same deserialized brackets as the parent but no
                    // SportsmenInfo.
                    newtcat.BracketsInfo = new BracketsInfo() {
                        TournamentCategoryId = tcat.Id,
                        ExecutionSchema = tcat.ExecutionSchema,
                        Main = BracketsHelper.GetDeSerializedBrackets(tcat.Main),
                        ExtraRounds = BracketsHelper.GetDeSerializedExtraRounds(tcat.ExtraRounds),
                        RoundRobin = BracketsHelper.GetDeSerializedRoundRobin(tcat.RoundRobin)
                    };

                    newtcat.People = new List<Sportsman>();

                    if (tcat.People != null)
                    {
                        foreach (var item in tcat.People)
                        {
                            var newItem = new Sportsman();
                            newItem.InjectFrom(item);
                            newtcat.People.Add(newItem);
                        }
                    }

                    to.SubCategories.Add(newtcat);
                }
            }

            return to;
        }
    }
}
