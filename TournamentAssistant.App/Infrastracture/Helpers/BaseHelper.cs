/*
 * Rebuilds one tournament category's bracket rounds inside the shared per-area list in
 * App.TournamentAreaRounds. It then renumbers the node order across every category in that area so
 * the fights form a single sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.Infrastracture.Helpers
{
    public static class BaseHelper
    {
        public static void PrepareNodesForOrdering(TournamentCategory category)
        {
            if (category == null) return;

            if (!App.TournamentAreaRounds.ContainsKey(category.Area))
            {
                App.TournamentAreaRounds.Add(category.Area, new List<Round>());
            }

            var brackets = new Dictionary<int, List<TournamentPair>>();
            // The bracket pairs are collected into lists keyed by depth, and each depth becomes
            // one Round.
            BracketsHelper.CollectCategoryBracketNodes(category, brackets);

            // Removing the category's old rounds first keeps repeated calls from adding duplicate
            // rounds.
            App.TournamentAreaRounds[category.Area].RemoveAll(r => r.CategoryId == category.Id);

            foreach (var depth in brackets.Keys.ToList())
            {
                // Only non-null pairs with both Left and Right set become nodes, in pair order.
                // IsEmpty marks pairs without a person.
                var round = new Round
                {
                    CategoryId = category.Id,
                    CategoryOrder = category.Order,
                    CategoryGender = category.Gender,
                    CategoryMaxAge = category.MaxAge,
                    CategoryMaxWeight = category.MaxWeight,
                    Depth = depth,
                    Nodes = brackets[depth]
                        .Where(p => p != null)
                        .Where(p => p.Left != null && p.Right != null)
                        .OrderBy(n => n.Order)
                        .Select(n => new Node
                        {
                            Name = n.NodeName,
                            IsEmpty = n.PersonId == Guid.Empty,
                            Order = n.Order,
                            PairId = n.Id })
                        .ToList()
                };
                App.TournamentAreaRounds[category.Area].Add(round);
            }

            // Numbers all nodes in the area from 1. Deeper rounds come first, then lower
            // CategoryOrder, then CategoryId. For example, depth-3 nodes of two categories take
            // 1..n before any depth-2 node.
            int i = 1;
            foreach (var item in App.TournamentAreaRounds[category.Area]
                .OrderByDescending(r => r.Depth)
                .ThenBy(r => r.CategoryOrder)
                .ThenBy(r => r.CategoryId))
            {
                foreach (var node in item.Nodes)
                {
                    node.Order = i;
                    i++;
                }
            }
        }
    }
}
