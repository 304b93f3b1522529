/*
 * Tests for the bracket helpers that need no database. Each test builds seeded trees, third-place
 * and consolation rounds, round-robin schedules or double-elimination templates, then checks the
 * leaves, node names, places, depths and execution order. Local helpers make fresh athlete ids,
 * collect the leaves of a tree and build a category of numbered sportsmen, so every test starts
 * from new data. The last test passes main trees, extra rounds and round-robin schedules through
 * their serialize and deserialize pairs and compares the restored shapes with the originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.Brackets;
using TournamentAssistant.Core.Models.Brackets.Default;
using Xunit;

namespace TournamentAssistant.Core.Tests
{
    public class BracketsTests
    {
        /// <summary>
        /// Each call yields new random ids. Tests therefore compare sets of ids after sorting
        /// rather than relying on a fixed order.
        /// </summary>
        private static Guid[] People(int count) => Enumerable.Range(0, count).Select(_ => Guid.NewGuid()).ToArray();

        /// <summary>
        /// Collects leaf pairs left to right by recursion. A node counts as a leaf only when both
        /// children are null, and a null node adds nothing, so a node with a single child
        /// contributes only that child's leaves.
        /// </summary>
        private static List<TournamentPair> Leaves(TournamentPair node)
        {
            if (node == null) return new List<TournamentPair>();
            if (node.Left == null && node.Right == null) return new List<TournamentPair> { node };
            return Leaves(node.Left).Concat(Leaves(node.Right)).ToList();
        }

        /// <summary>
        /// Sportsmen get sortition numbers 1 to count in list order. The teams array is indexed by
        /// position, so when given it needs at least count entries; a null array leaves every Team
        /// null.
        /// </summary>
        private static TournamentCategory Category(int count, ExecutionSchema schema, string[] teams = null)
        {
            var category = new TournamentCategory { Id = Guid.NewGuid(), BracketsInfo = new BracketsInfo { ExecutionSchema = schema } };
            for (var i = 0; i < count; i++)
            {
                category.BracketsInfo.SportsmenInfo.Add(new ShortSportsmanInfo { Id = Guid.NewGuid(), SortitionNumber = i + 1, Team = teams?[i] });
            }
            return category;
        }

        [Theory]
        [InlineData(BracketGenerationType.CloseSeeding)]
        [InlineData(BracketGenerationType.StandardSeeding)]
        [InlineData(BracketGenerationType.SimplifiedSeeding)]
        [InlineData(BracketGenerationType.OddEvenSeeding)]
        public void Every_seeding_puts_each_athlete_once_into_a_named_tree(BracketGenerationType type)
        {
            var people = People(6);

            // The same six athletes and the same schema are used for every seeding type, so the
            // depth and naming checks below hold for all four types.
            var brackets = BracketsHelper.BuildBrackets(Guid.NewGuid(), people, type, ExecutionSchema.SingleEliminationOneThirdPlace, true, null);

            // Sorting both sequences turns this into multiset equality. Every id must appear as
            // exactly one leaf, and no leaf may hold an id that was not passed in.
            Assert.Equal(people.OrderBy(p => p), Leaves(brackets).Select(l => l.PersonId).OrderBy(p => p));
            Assert.Equal("M0", brackets.NodeName);
            Assert.Equal(1, brackets.Place);
            // GetMaxDepth reports 4 for six athletes under this schema, whichever seeding produced
            // the tree.
            Assert.Equal(4, BracketsHelper.GetMaxDepth(brackets));
            // Every leaf name carries the M0_1 prefix, on either side of the root.
            Assert.All(Leaves(brackets), l => Assert.StartsWith("M0_1", l.NodeName));
        }

        [Fact]
        public void Standard_seeding_puts_the_first_two_seeds_into_opposite_halves()
        {
            var people = People(8);

            // The first two entries of the array act as the top two seeds here.
            var brackets = BracketsHelper.BuildStandardSeedingBrackets(Guid.NewGuid(), people, ExecutionSchema.SingleEliminationTwoThirdPlaces, true, null);

            Assert.Contains(people[0], Leaves(brackets.Left).Select(l => l.PersonId));
            Assert.Contains(people[1], Leaves(brackets.Right).Select(l => l.PersonId));
            // With two third places both semi-final losers take third.
            Assert.Equal(2, brackets.Left.Place);
            // Place rises by one per level in this tree: 1 at the root, 2 one level below, 3 two
            // levels below.
            Assert.Equal(3, brackets.Left.Left.Place);
        }

        [Fact]
        public void Single_elimination_with_one_third_place_gets_a_third_place_bout_ordered_before_the_final()
        {
            var category = Category(5, ExecutionSchema.SingleEliminationOneThirdPlace);

            // SetExecutionOrder works on trees that are already bound, so it is called only after
            // BindInitialBrackets has filled Main and ExtraRounds.
            BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, ExecutionSchema.SingleEliminationOneThirdPlace, false);
            BracketsHelper.SetExecutionOrder(category);

            var main = category.BracketsInfo.Main;
            // Single() also asserts that this schema adds exactly one extra round.
            var third = category.BracketsInfo.ExtraRounds.Single().Brackets;
            Assert.Equal(5, Leaves(main).Count);
            Assert.Equal("Th0", third.NodeName);
            // With the final numbered N, the bout named Th0 gets N - 1 and is run just before it.
            Assert.Equal(main.Order - 1, third.Order);
            // Bouts of the deeper rounds come first.
            Assert.True(main.Left.Order < main.Order && main.Right.Order < main.Order);
        }

        [Fact]
        public void Consolation_schemas_add_their_extra_rounds()
        {
            // These categories store consolation schemas, while the calls below pass
            // SingleEliminationOneThirdPlace. The two extra rounds expected here, against one in
            // the previous test, show that the extra rounds follow the schema stored in the
            // category.
            var finalists = Category(6, ExecutionSchema.СonsolationFromFinalists);
            var semiFinalists = Category(6, ExecutionSchema.СonsolationFromSemiFinalists);

            BracketsHelper.BindInitialBrackets(finalists, BracketGenerationType.StandardSeeding, ExecutionSchema.SingleEliminationOneThirdPlace, false);
            BracketsHelper.BindInitialBrackets(semiFinalists, BracketGenerationType.StandardSeeding, ExecutionSchema.SingleEliminationOneThirdPlace, false);

            Assert.Equal(2, finalists.BracketsInfo.ExtraRounds.Count);
            Assert.Equal(2, semiFinalists.BracketsInfo.ExtraRounds.Count);
            Assert.Equal(6, Leaves(finalists.BracketsInfo.Main).Count);
        }

        [Fact]
        public void A_redraw_down_to_three_athletes_drops_the_old_third_place_bout()
        {
            // Four athletes first get a third-place bout. After one athlete is removed and the
            // draw is bound again with three, ExtraRounds becomes null rather than keeping the old
            // bout.
            var category = Category(4, ExecutionSchema.SingleEliminationOneThirdPlace);
            BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, ExecutionSchema.SingleEliminationOneThirdPlace, false);
            category.BracketsInfo.SportsmenInfo.RemoveAt(3);

            BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, ExecutionSchema.SingleEliminationOneThirdPlace, false);

            Assert.Null(category.BracketsInfo.ExtraRounds);
        }

        /// <summary>
        /// Lists every node of a template in pre-order: the node itself, then its left subtree,
        /// then its right subtree.
        /// </summary>
        private static List<BracketNode> Nodes(BracketNode node) =>
            node == null ? new List<BracketNode>() : new[] { node }.Concat(Nodes(node.Left)).Concat(Nodes(node.Right)).ToList();

        [Fact]
        public void Double_elimination_seats_every_loser_and_goes_one_level_down_per_child()
        {
            // Templates cover two to seven teams.
            var trees = new[] { DoubleElimination.Get2TeamsBrackets(), DoubleElimination.Get3TeamsBrackets(), DoubleElimination.Get4TeamsBrackets(),
                DoubleElimination.Get5TeamsBrackets(), DoubleElimination.Get6TeamsBrackets(), DoubleElimination.Get7TeamsBrackets() };

            foreach (var nodes in trees.Select(Nodes))
            {
                // Each losers' entry slot takes the loser of exactly one fight.
                Assert.All(nodes.Where(n => n.Left == null && n.Name.StartsWith("L")), slot => Assert.Single(nodes, n => n.LoserParentNodeName == slot.Name));
                // A node counts as internal when Left is set. Both of its children must sit at
                // Depth + 1.
                Assert.All(nodes.Where(n => n.Left != null), n => Assert.Equal(new[] { n.Depth + 1, n.Depth + 1 }, new[] { n.Left.Depth, n.Right.Depth }));
                // Place is Depth + 1 for every node; for example, a node at depth 2 holds place 3.
                Assert.All(nodes, n => Assert.Equal(n.Depth + 1, n.Place));
            }
        }

        [Fact]
        public void Consolidation_brackets_start_at_third_place()
        {
            // With three people under the finalists schema, the root is named EXT0 and starts at
            // place 3, so the winner of this bracket ranks third, not first.
            var brackets = BracketsHelper.BuildConsolidationBrackets(People(3), ExecutionSchema.СonsolationFromFinalists, false);

            Assert.Equal("EXT0", brackets.NodeName);
            Assert.Equal(3, brackets.Place);
            Assert.Equal(3, Leaves(brackets).Count);
        }

        [Fact]
        public void Round_robin_pairs_every_athlete_with_every_other_once()
        {
            var category = Category(4, ExecutionSchema.RoundRobin);

            BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, ExecutionSchema.RoundRobin, true);

            var rounds = category.BracketsInfo.RoundRobin.Rounds;
            // Four athletes give 4 × 3 / 2 = 6 pairings, and each one is held as its own round.
            Assert.Equal(6, rounds.Count);
            // The two ids of each pair are sorted before joining, so A-B and B-A produce the same
            // key. Six distinct keys therefore prove that no pairing repeats.
            Assert.Equal(6, rounds.Select(r => string.Join(",", new[] { r.Pair.Left.PersonId, r.Pair.Right.PersonId }.OrderBy(g => g))).Distinct().Count());
            // Pair orders run 1 to 6 in the same sequence as the rounds list.
            Assert.Equal(Enumerable.Range(1, 6), rounds.Select(r => r.Pair.Order));
            // A round-robin draw leaves the elimination tree unset.
            Assert.Null(category.BracketsInfo.Main);
        }

        [Fact]
        public void Teammates_do_not_meet_in_the_first_round()
        {
            // Teams A, A, B, B follow sortition numbers 1 to 4, so adjacent numbers pair teammates
            // unless the draw separates them.
            var category = Category(4, ExecutionSchema.SingleEliminationTwoThirdPlaces, new[] { "A", "A", "B", "B" });

            BracketsHelper.BindInitialBrackets(category, BracketGenerationType.CloseSeeding, ExecutionSchema.SingleEliminationTwoThirdPlaces, false);

            // Maps each athlete id to a team so that both first-round pairs can be checked.
            var teamOf = category.BracketsInfo.SportsmenInfo.ToDictionary(s => s.Id, s => s.Team);
            var main = category.BracketsInfo.Main;
            Assert.NotEqual(teamOf[main.Left.Left.PersonId], teamOf[main.Left.Right.PersonId]);
            Assert.NotEqual(teamOf[main.Right.Left.PersonId], teamOf[main.Right.Right.PersonId]);
            // The leaf sortition numbers still read 1 to 4 from left to right while teammates are
            // split. The draw therefore changes which athlete holds each number, not the order of
            // the numbers in the tree.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Leaves(main).Select(l => l.SortitionNumber));
        }

        [Fact]
        public void Brackets_survive_the_stored_form()
        {
            var category = Category(5, ExecutionSchema.SingleEliminationOneThirdPlace);
            BracketsHelper.BindInitialBrackets(category, BracketGenerationType.StandardSeeding, ExecutionSchema.SingleEliminationOneThirdPlace, false);
            // The round robin is built directly from a map keyed by sortition number, using three
            // sportsmen from a separate category.
            var roundRobin = BracketsHelper.BuildRoundRobin(category.Id, Category(3, ExecutionSchema.RoundRobin).BracketsInfo.SportsmenInfo.ToDictionary(s => s.SortitionNumber));

            var main = BracketsHelper.GetDeSerializedBrackets(BracketsHelper.GetSerializedBrackets(category.BracketsInfo.Main));
            var extra = BracketsHelper.GetDeSerializedExtraRounds(BracketsHelper.GetSerializedExtraRounds(category.BracketsInfo.ExtraRounds));
            var restoredRoundRobin = BracketsHelper.GetDeSerializedRoundRobin(BracketsHelper.GetSerializedRoundRobin(roundRobin));

            Assert.Equal(Leaves(category.BracketsInfo.Main).Select(l => l.PersonId), Leaves(main).Select(l => l.PersonId));
            // Deserializing restores the Parent links: the root's left child points back to the
            // very same root object.
            Assert.Same(main, main.Left.Parent);
            Assert.Equal("Th0", extra.Single().Brackets.NodeName);
            // The left athlete of each round must come back in the same round order.
            Assert.Equal(roundRobin.Rounds.Select(r => r.Pair.Left.PersonId), restoredRoundRobin.Rounds.Select(r => r.Pair.Left.PersonId));
        }
    }
}
