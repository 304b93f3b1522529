/*
 * Reorders the people in a bracket's leaves so that people from the same team are spread apart,
 * then writes the new order back into the same leaves. The leaves are gathered left to right and
 * grouped by the team whose list holds their PersonId. The groups are interleaved one leaf per
 * team per pass, and the result is reassigned in the same left-to-right walk, with SortitionNumber
 * counting from 1. Only the leaves' PersonId and SortitionNumber change; the tree's shape stays as
 * it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Helpers
{
    public static class TournamentTreeOptimizer
    {
        public static void OptimizeTree(TournamentPair root, Dictionary<string, List<Guid>> teamPlayers)
        {
            // If either argument is null, the tree is left untouched.
            if (root == null || teamPlayers == null) return;
            
            // collect all leaf nodes
            var allPlayers = CollectLeafPlayers(root);
            
            // sort players by team
            var optimizedPlayers = OptimizePlayerDistribution(allPlayers, teamPlayers);
            
            // rebuild tree with optimized arrangement
            RebuildTreeWithNewOrder(root, optimizedPlayers);
        }
        
        private static List<TournamentPair> CollectLeafPlayers(TournamentPair node)
        {
            var players = new List<TournamentPair>();
            CollectLeafPlayersDFS(node, players);
            return players;
        }
        
        private static void CollectLeafPlayersDFS(TournamentPair node, List<TournamentPair> players)
        {
            if (node == null) return;
            
            // A node with one child is not a leaf, and the call on its null side simply returns.
            // Visiting Left before Right fixes the leaf order that AssignSortitionNumbers walks
            // again later.
            if (node.Left == null && node.Right == null)
            {
                // leaf node
                players.Add(node);
                return;
            }
            
            CollectLeafPlayersDFS(node.Left, players);
            CollectLeafPlayersDFS(node.Right, players);
        }
        
        private static List<TournamentPair> OptimizePlayerDistribution(List<TournamentPair> players, Dictionary<string, List<Guid>> teamPlayers)
        {
            // reverse mapping from player ID to team ID
            var playerToTeam = new Dictionary<Guid, string>();
            foreach (var team in teamPlayers)
            {
                foreach (var playerId in team.Value)
                {
                    // If a PersonId appears in more than one team's list, the team enumerated last
                    // wins.
                    playerToTeam[playerId] = team.Key;
                }
            }
            
            // group players by team
            var teamGroups = players.GroupBy(p => playerToTeam.ContainsKey(p.PersonId) ? playerToTeam[p.PersonId] : "Unknown")
                                   .OrderByDescending(g => g.Count())
                                   .ToList();
            
            // With no leaves the count is zero, so the loop below never runs and an empty list
            // comes back.
            if (teamGroups.Count == 1)
            {
                // single team, no need to optimize
                return players;
            }
            
            // re-arrange using round-robin
            var result = new List<TournamentPair>();
            var teamQueues = teamGroups.Select(g => new Queue<TournamentPair>(g)).ToList();
            
            // Each pass takes one leaf from every queue that still has one, largest team first.
            // Teams A with 3 leaves, B with 2 and C with 1 give A, B, C, A, B, A.
            while (teamQueues.Any(q => q.Count > 0))
            {
                foreach (var queue in teamQueues.Where(q => q.Count > 0))
                {
                    result.Add(queue.Dequeue());
                }
            }
            
            return result;
        }
        
        private static void RebuildTreeWithNewOrder(TournamentPair root, List<TournamentPair> newOrder)
        {
            // re-assign SortitionNumber; the people are taken before the leaves are overwritten
            int counter = 1;
            AssignSortitionNumbers(root, newOrder.Select(p => p.PersonId).ToList(), ref counter);
        }
        
        private static void AssignSortitionNumbers(TournamentPair node, List<Guid> newOrder, ref int counter)
        {
            if (node == null) return;
            
            if (node.Left == null && node.Right == null)
            {
                // leaf node: it takes the person at its position in the new arrangement. Numbers
                // follow left-to-right leaf order in the tree, starting at 1.
                if (counter <= newOrder.Count)
                {
                    node.PersonId = newOrder[counter - 1];
                    node.SortitionNumber = counter++;
                }
                return;
            }
            
            AssignSortitionNumbers(node.Left, newOrder, ref counter);
            AssignSortitionNumbers(node.Right, newOrder, ref counter);
        }
    }
}
