/*
 * Builds, labels and stores tournament trees of TournamentPair nodes for a category:
 * single-elimination brackets in several seeding layouts, consolation and third-place side
 * brackets, and round-robin schedules. The elimination builders lay entrants out as leaves and
 * join neighbours level by level into one root. They may pass the tree and a team-to-players map
 * to TournamentTreeOptimizer, then set parent links, depth, place and name, and finally execution
 * order. BindInitialBrackets picks a builder from the execution schema, writes Main, ExtraRounds
 * and RoundRobin into the category's BracketsInfo, and sets to null the ones that schema does not
 * use. Other members walk finished trees to group nodes by level, assign pair ids and execution
 * order, find or swap nodes, and convert trees to and from BinaryFormatter byte arrays. The only
 * state shared between calls is the static leaf counter read by GetNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Models.Brackets;

namespace TournamentAssistant.Core.Helpers
{
    /// <summary>
    /// Every member is static, so callers use the type name and never create an instance.
    /// </summary>
    public class BracketsHelper
    {
        /// <summary>
        /// Number of leaves GetNode has filled so far; the k-th leaf it creates takes ids[k-1].
        /// BuildEqualGapSeedingBrackets resets it to zero before building, but a direct GetNode
        /// call continues from whatever count the last build left behind.
        /// </summary>
        private static int _order;

        /// <summary>
        /// Строит сетку с равномерным распределением участников по ветвям
        /// </summary>
        public static TournamentPair BuildEqualGapSeedingBrackets(Guid[] res, string namePrefix, bool isMain = true, bool isOlimpic = false)
        {
            // The reset makes the first leaf read ids[0]; without it a second build would carry on
            // from the previous count and index past the end of res.
            _order = 0;

            var depth = 0;
            // GetNode builds the whole shape and fills the leaves from res in left-to-right order.
            // For two entries it yields a root with two single-person leaves named prefix0_1L and
            // prefix0_1R.
            var node = GetNode(res.Length, res.Length == 6, res, depth, $"{namePrefix}0", isMain, isOlimpic);
            // GetNode leaves Parent unset, and TraverseNodes reads node.Parent while seeding, so
            // the links have to exist before the next step.
            SetParents(node, null);
            // Seeding overwrites the PersonId and SortitionNumber of each leaf in TraverseNodes'
            // alternating order. A non-main bracket keeps the ids GetNode placed, with sortition
            // number 0.
            if (isMain)
                SeedTournamentAttendies(node, res);
            return node;
        }

        /// <summary>
        /// Строит сетку
        /// </summary>
        /// <param name="categoryId">Id активной категории для которой строится сетка</param>
        /// <param name="res">Занятые места сетки: индекс - место, значение - ID спортсмена</param>
        /// <param name="schema">Схема проведения соревнования</param>
        /// <param name="isMain">Основная ли категория для которой строится сетка</param>
        public static TournamentPair BuildBrackets(Guid categoryId, Guid[] res, BracketGenerationType type, ExecutionSchema schema, bool isMain, Dictionary<string, List<Guid>> mapped)
        {
            // Any generation type without its own case falls through to the simplified layout.
            switch (type)
            {
                case BracketGenerationType.CloseSeeding:
                    return BuildCloseSeedingBrackets(categoryId, res, schema, isMain, mapped);
                case BracketGenerationType.StandardSeeding:
                    return BuildStandardSeedingBrackets(categoryId, res, schema, isMain, mapped);
                case BracketGenerationType.OddEvenSeeding:
                    return BuildOddEvenSeedingBrackets(categoryId, res, schema, isMain, mapped);
                default:
                    return BuildSimplifiedSeedingBrackets(categoryId, res, schema, isMain, mapped);
            }
        }

        /// <summary>
        /// Строит сетку
        /// </summary>
        /// <param name="categoryId">Id активной категории для которой строится сетка</param>
        /// <param name="res">Занятые места сетки: индекс - место, значение - ID спортсмена</param>
        /// <param name="schema">Схема проведения соревнования</param>
        /// <param name="isMain">Основная ли категория для которой строится сетка</param>
        public static TournamentPair BuildCloseSeedingBrackets(Guid categoryId, Guid[] res, ExecutionSchema schema, bool isMain, Dictionary<string, List<Guid>> mapped)
        {
            // Close seeding keeps entrants in list order, with sortition numbers 1..n and no empty
            // slots. Example for 6 entrants: BuildInitialPairs joins 1-2 and 3-4 and puts 5 and 6
            // in front. CollectNodesToBracket then turns [5, 6, (1,2), (3,4)] into ((5,6),
            // ((1,2),(3,4))).
            var queue = new Queue<TournamentPair>();
            for (var i = 0; i < res.Length; i++)
                queue.Enqueue(new TournamentPair
                {
                    CategoryId = categoryId,
                    PersonId = res[i],
                    SortitionNumber = i + 1,
                });

            var pairs = new List<TournamentPair>();

            // Pairs entrants from the front until formed pairs plus waiting entrants make a power
            // of two. With an empty res the first Dequeue throws InvalidOperationException.
            BuildInitialPairs(queue, pairs);

            CollectNodesToBracket(pairs);
            // After collection the list holds exactly one node, the root.
            var brackets = pairs[0];

            // The three labelling calls below run after the optimizer returns, so they name and
            // number the tree as the optimizer left it.
            if (mapped != null) TournamentTreeOptimizer.OptimizeTree(brackets, mapped);

            SetParents(brackets, null);
            // The root name "M0" gives rise to names such as "M0_1L" and "M0_1L_2R". The count
            // passed is res.Length, which SetDepthAndPlace uses for its three-entrant third-place
            // rule.
            SetDepthAndPlace(brackets, 0, $"M0", res.Length, schema, isMain);
            // Numbers the matches from the deepest level up to the root, so the root ends with the
            // highest Order.
            SetNodesOrder(brackets);

            return brackets;
        }

        /// <summary>
        /// Строит сетку
        /// </summary>
        /// <param name="categoryId">Id активной категории для которой строится сетка</param>
        /// <param name="res">Занятые места сетки: индекс - место, значение - ID спортсмена</param>
        /// <param name="schema">Схема проведения соревнования</param>
        /// <param name="isMain">Основная ли категория для которой строится сетка</param>
        public static TournamentPair BuildStandardSeedingBrackets(Guid categoryId, Guid[] res, ExecutionSchema schema, bool isMain, Dictionary<string, List<Guid>> mapped)
        {
            // Slots are padded to a power of two. For example, 5 entrants use 8 slots; positions
            // above 5 are empty and are dropped in PrepreBrackets, which gives byes.
            var array = new List<int>();
            var poweroftwo = res.Length;
            // GetTopPowOfTwo returns the power strictly above its argument (4 gives 8), so an
            // exact power has to be kept as it is.
            if (!IsPowerOfTwo(poweroftwo))
                poweroftwo = GetTopPowOfTwo(poweroftwo);
            for (var i = 1; i <= poweroftwo; i++)
                array.Add(i);

            // For 8 slots this yields 1, 8, 5, 4, 3, 6, 7, 2, so the first-round neighbours are
            // 1-8, 5-4, 3-6 and 7-2.
            var list = GetInitialSeeding(array);

            // Trace for 5 entrants: 1-8, 3-6 and 7-2 each lose their empty partner and leave 1, 3
            // and 2 as bare leaves. Only 5-4 becomes a match, and the tree is ((1,(5,4)),(3,2)).
            return PrepreBrackets(categoryId, res, list, schema, isMain, mapped);
        }

        /// <summary>
        /// Строит сетку
        /// </summary>
        /// <param name="categoryId">Id активной категории для которой строится сетка</param>
        /// <param name="res">Занятые места сетки: индекс - место, значение - ID спортсмена</param>
        /// <param name="schema">Схема проведения соревнования</param>
        /// <param name="isMain">Основная ли категория для которой строится сетка</param>
        public static TournamentPair BuildSimplifiedSeedingBrackets(Guid categoryId, Guid[] res, ExecutionSchema schema, bool isMain, Dictionary<string, List<Guid>> mapped)
        {
            var array = new List<int>();
            var poweroftwo = res.Length;
            if (!IsPowerOfTwo(poweroftwo))
                poweroftwo = GetTopPowOfTwo(poweroftwo);
            for (var i = 1; i <= poweroftwo; i++)
                array.Add(i);

            var list = GetInitialSeeding(array);

            // Same layout as standard seeding, but reorder = true then renumbers the leaves 1..n
            // from left to right and gives leaf k the entrant res[k-1]. For 5 entrants
            // ((1,(5,4)),(3,2)) becomes ((1,(2,3)),(4,5)) by sortition number.
            return PrepreBrackets(categoryId, res, list, schema, isMain, mapped, true);
        }

        /// <summary>
        /// Turns a seeding order of slot numbers into a bracket. Slot k holds res[k-1] and slots
        /// beyond res.Length are empty. Adjacent slots become a match only when both are filled, a
        /// lone filled slot moves up as a bye leaf, and two empty slots are dropped. The slot list
        /// must have exactly one entry or an even count.
        /// </summary>
        private static TournamentPair PrepreBrackets(Guid categoryId, Guid[] res, List<int> array, ExecutionSchema schema, bool isMain, Dictionary<string, List<Guid>> mapped, bool reorder = false)
        {
            var queue = new Queue<TournamentPair>();
            var pairs = new List<TournamentPair>();

            // Maps the sortition number of each filled slot to its entrant. The simplified reorder
            // reads it by the new left-to-right leaf number, so it must hold every number from 1
            // to the leaf count, or KeyNotFoundException is thrown.
            var personBySortitionNumber = new Dictionary<int, Guid>();

            for (var i = 0; i < array.Count; i++)
            {
                var item = new TournamentPair
                {
                    CategoryId = categoryId,
                    PersonId = array[i] <= res.Length
                        ? res[array[i] - 1] : Guid.Empty,
                    SortitionNumber = array[i],
                };

                queue.Enqueue(item);

                if (item.PersonId != Guid.Empty)
                {
                    personBySortitionNumber.Add(item.SortitionNumber, item.PersonId);
                }

            }

            // A single slot (one entrant, since 1 counts as a power of two) cannot be paired, so a
            // fresh leaf with Place 1 becomes the whole bracket.
            if (queue.Count == 1)
            {
                var item = new TournamentPair
                {
                    CategoryId = categoryId,
                    PersonId = array[0] <= res.Length
                        ? res[array[0] - 1] : Guid.Empty,
                    SortitionNumber = array[0],
                    Place = 1,
                };
                pairs.Add(item);
            }
            else
            {
                // Dequeues two at a time. The slot count here is a power of two of at least 2, so
                // the queue never runs out in the middle of a pair.
                while (queue.Count > 0)
                {
                    var left = queue.Dequeue();
                    var right = queue.Dequeue();
                    if (left.PersonId != Guid.Empty && right.PersonId != Guid.Empty)
                    {
                        var pair = new TournamentPair
                        {
                            CategoryId = categoryId,
                            PersonId = Guid.Empty,
                            Left = left,
                            Right = right,
                        };
                        pairs.Add(pair);
                    }
                    else if (left.PersonId != Guid.Empty && right.PersonId == Guid.Empty)
                    {
                        pairs.Add(left);
                    }
                    else if (left.PersonId == Guid.Empty && right.PersonId != Guid.Empty)
                    {
                        pairs.Add(right);
                    }
                }

                // Joins the first-round matches and bye leaves neighbour by neighbour until a
                // single root remains.
                CollectNodesToBracket(pairs);
            }

            var brackets = pairs[0];

            if (reorder)
            {
                var currentNumber = 0;
                // Runs before the optimizer, so the team map is applied to the renumbered
                // entrants.
                ReorderForSimplifiedBrakets(brackets, personBySortitionNumber, ref currentNumber);
            }
            if (mapped != null) TournamentTreeOptimizer.OptimizeTree(brackets, mapped);

            SetParents(brackets, null);
            SetDepthAndPlace(brackets, 0, $"M0", res.Length, schema, isMain);
            SetNodesOrder(brackets);

            return brackets;
        }

        /// <summary>
        /// Post-order walk that visits leaves from left to right and numbers them 1, 2, 3… through
        /// the shared ref counter. Each leaf gets the entrant whose original sortition number
        /// equals its new number. Inner nodes keep their values.
        /// </summary>
        private static void ReorderForSimplifiedBrakets(TournamentPair node, Dictionary<int, Guid> personBySortitionNumber, ref int currentNumber)
        {
            if (node == null)
                return;

            ReorderForSimplifiedBrakets(node.Left, personBySortitionNumber, ref currentNumber);
            ReorderForSimplifiedBrakets(node.Right, personBySortitionNumber, ref currentNumber);

            if (node.Left == null && node.Right == null)
            {
                currentNumber += 1;
                node.SortitionNumber = currentNumber;
                node.PersonId = personBySortitionNumber[currentNumber];
            }
        }

        /// <summary>
        /// Same slot pairing as PrepreBrackets, without a category id, optimizer or reordering, and
        /// with consolation place rules instead of main-bracket ones.
        /// </summary>
        private static TournamentPair PrepreBracketsForConsolidated(Guid[] res, List<int> array, ExecutionSchema schema, bool isMain)
        {
            var queue = new Queue<TournamentPair>();
            var pairs = new List<TournamentPair>();

            for (var i = 0; i < array.Count; i++)
                queue.Enqueue(new TournamentPair
                {
                    PersonId = array[i] <= res.Length
                        ? res[array[i] - 1] : Guid.Empty,
                    SortitionNumber = array[i],
                });

            if (queue.Count == 1)
            {
                var item = new TournamentPair
                {
                    PersonId = array[0] <= res.Length
                        ? res[array[0] - 1] : Guid.Empty,
                    SortitionNumber = array[0],
                    Place = 1,
                };
                pairs.Add(item);
            }
            else
            {
                while (queue.Count > 0)
                {
                    var left = queue.Dequeue();
                    var right = queue.Dequeue();
                    if (left.PersonId != Guid.Empty && right.PersonId != Guid.Empty)
                    {
                        var pair = new TournamentPair
                        {
                            PersonId = Guid.Empty,
                            Left = left,
                            Right = right,
                        };
                        pairs.Add(pair);
                    }
                    else if (left.PersonId != Guid.Empty && right.PersonId == Guid.Empty)
                    {
                        pairs.Add(left);
                    }
                    else if (left.PersonId == Guid.Empty && right.PersonId != Guid.Empty)
                    {
                        pairs.Add(right);
                    }
                }

                CollectNodesToBracket(pairs);
            }

            var brackets = pairs[0];

            SetParents(brackets, null);
            // The root is named "EXT0". Places come from SetConsolidatedDepthAndPlace, so the root
            // gets 3 and its children 4.
            SetConsolidatedDepthAndPlace(brackets, 0, $"EXT0");
            SetNodesOrder(brackets);

            return brackets;
        }

        /// <summary>
        /// Строит сетку
        /// </summary>
        /// <param name="categoryId">Id активной категории для которой строится сетка</param>
        /// <param name="res">Занятые места сетки: индекс - место, значение - ID спортсмена</param>
        /// <param name="schema">Схема проведения соревнования</param>
        /// <param name="isMain">Основная ли категория для которой строится сетка</param>
        public static TournamentPair BuildOddEvenSeedingBrackets(Guid categoryId, Guid[] res, ExecutionSchema schema, bool isMain, Dictionary<string, List<Guid>> mapped)
        {
            // Odd and even slot numbers are seeded separately and joined one after the other, so
            // the odd slots fill the first half of the first-round list and the even slots the
            // second half. For 8 slots the odd list 1,3,5,7 seeds to 1,7,5,3 and the even list to
            // 2,8,6,4. The first-round neighbours are therefore 1-7, 5-3, 2-8 and 6-4.
            var arrayOdd = new List<int>();
            var arrayEven = new List<int>();
            var concatenatedArray = new List<int>();
            var poweroftwo = res.Length;

            if (!IsPowerOfTwo(poweroftwo))
                poweroftwo = GetTopPowOfTwo(poweroftwo);

            for (var i = 1; i <= poweroftwo; i++)
            {
                if (i % 2 == 0)
                    arrayEven.Add(i);
                else
                    arrayOdd.Add(i);
            }

            // Each half has a power-of-two length, so GetInitialSeeding accepts it. With a single
            // slot the even list is empty and seeds to an empty list.
            var listOdd = GetInitialSeeding(arrayOdd);
            var listEven = GetInitialSeeding(arrayEven);

            concatenatedArray.AddRange(listOdd);
            concatenatedArray.AddRange(listEven);

            return PrepreBrackets(categoryId, res, concatenatedArray, schema, isMain, mapped);
        }

        /// <summary>
        /// Builds a consolation bracket with slots in plain order 1..N and no seeding permutation,
        /// so slot 2k-1 meets slot 2k. For 3 entrants, 1 meets 2 and 3 gets a bye against the empty
        /// slot 4.
        /// </summary>
        public static TournamentPair BuildConsolidationBrackets(Guid[] res, ExecutionSchema schema, bool isMain)
        {
            var array = new List<int>();
            var poweroftwo = res.Length;
            if (!IsPowerOfTwo(poweroftwo))
                poweroftwo = GetTopPowOfTwo(poweroftwo);
            for (var i = 1; i <= poweroftwo; i++)
                array.Add(i);

            return PrepreBracketsForConsolidated(res, array, schema, isMain);
        }

        /// <summary>
        ///  Собирает верхнее дерево сетки из пары и решетки
        /// </summary>
        private static void CollectNodesToBracket(List<TournamentPair> pairs)
        {
            // Each pass pairs neighbours under new parents until one node is left; an odd count
            // gives the last parent only a Left child. Example: a, b, c become (a,b) and (c,null),
            // then one root. An empty list stays empty, so callers that read pairs[0] need at
            // least one node.
            while (pairs.Count > 1)
            {
                var queue = new Queue<TournamentPair>();
                for (var i = 0; i < pairs.Count; i++)
                    queue.Enqueue(pairs[i]);

                pairs.Clear();

                while (queue.Count > 0)
                {
                    TournamentPair left = null;
                    TournamentPair right = null;
                    if (queue.Count > 0)
                        left = queue.Dequeue();
                    if (queue.Count > 0)
                        right = queue.Dequeue();
                    var pair = new TournamentPair
                    {
                        PersonId = Guid.Empty,
                        Left = left,
                        Right = right,
                    };
                    pairs.Add(pair);
                }
            }
        }

        /// <summary>
        /// Собирает бригет внутри решетки из оставшейся очереди с пустыми спортсменами
        /// </summary>
        private static int BuildInitialPairs(Queue<TournamentPair> queue, List<TournamentPair> pairs)
        {
            // Each pass turns two waiting entrants into one match, which lowers matches plus
            // waiting entrants by one. It stops once that total is a power of two and returns the
            // number of matches formed. For 5 entrants the total goes from 5 to 4 after joining
            // 1-2, which leaves 3, 4 and 5 waiting.
            var offset = 0;
            while (!IsPowerOfTwo(offset + queue.Count))
            {
                var left = queue.Dequeue();
                var right = queue.Dequeue();
                var pair = new TournamentPair
                {
                    PersonId = Guid.Empty,
                    Left = left,
                    Right = right,
                };
                pairs.Add(pair);
                offset++;
            }

            // The stack reverses the queue twice. The waiting entrants are therefore inserted at
            // the front in their original order, ahead of the matches: [3, 4, 5, (1,2)] for 5
            // entrants.
            var reversed = new Stack<TournamentPair>();

            if (queue.Count > 0)
            {

                while (queue.Count > 0)
                    reversed.Push(queue.Dequeue());

                while (reversed.Count > 0)
                    pairs.Insert(0, reversed.Pop());
            }

            return offset;
        }


        /// <summary>
        /// Pre-order walk that stamps Depth, Place and NodeName on every node, leaves included. In
        /// a main bracket, depth 0 gets 1 and depth 1 gets 2. Depth 2 gets 3 with two third places
        /// or exactly three entrants, 4 with one third place, and 3 otherwise through
        /// 2^(depth-1)+1. Depth 3 gets 5 and depth 4 gets 9. A non-main bracket gets 3 at its root
        /// and 0 everywhere else.
        /// </summary>
        private static void SetDepthAndPlace(TournamentPair node, int depth, string nodeName, int count, ExecutionSchema schema, bool isMain)
        {
            if (node == null)
                return;

            var place = 0;
            if (isMain)
            {
                if (depth < 2)
                {
                    place = depth + 1;
                }
                else if (depth == 2 && (schema == ExecutionSchema.SingleEliminationTwoThirdPlaces || count == 3))
                {
                    place = 3;
                }
                else if (depth == 2 && schema == ExecutionSchema.SingleEliminationOneThirdPlace)
                {
                    place = 4;
                }
                else
                {
                    place = (int)Math.Pow(2, depth - 1) + 1;
                }
            }
            else if (!isMain && depth == 0)
            {
                place = 3;
            }

            node.Depth = depth;
            node.Place = place;
            node.NodeName = nodeName;

            // Children take the parent's name plus an underscore, their depth and L or R: M0 gives
            // M0_1L and M0_1R, then M0_1L_2R.
            var newNodeName = $"{nodeName}_{depth + 1}";
            SetDepthAndPlace(node.Left, depth + 1, newNodeName + "L", count, schema, isMain);
            SetDepthAndPlace(node.Right, depth + 1, newNodeName + "R", count, schema, isMain);
        }

        /// <summary>
        /// Consolation places: the root gets 3, depth 1 gets 4, and deeper nodes get 2^(depth-1)+1.
        /// Children of a depth-1 node are given depth 3 rather than 2, so the next places are 5 at
        /// depth 3 and 9 at depth 4. Names still carry the parent's depth plus one, e.g. EXT0_1L_2R
        /// at depth 3.
        /// </summary>
        public static void SetConsolidatedDepthAndPlace(TournamentPair node, int depth, string nodeName)
        {
            if (node == null)
                return;

            int place;
            if (depth == 0)
            {
                place = 3;
            }
            else if (depth == 1)
            {
                place = 4;
            }
            else
            {
                place = (int)Math.Pow(2, depth - 1) + 1;
            }

            node.Depth = depth;
            node.Place = place;
            node.NodeName = nodeName;

            var newNodeName = $"{nodeName}_{depth + 1}";
            SetConsolidatedDepthAndPlace(node.Left, depth == 1 ? depth + 2 : depth + 1, newNodeName + "L");
            SetConsolidatedDepthAndPlace(node.Right, depth == 1 ? depth + 2 : depth + 1, newNodeName + "R");
        }

        /// <summary>
        /// Расставляет по решетке сортировочные номера
        /// </summary>
        public static List<int> GetInitialSeeding(List<int> numbers)
        {
            // Lengths 1 through 64 that are powers of two get a fixed permutation of positions. In
            // each table, adjacent entries add up to length + 1, so for input 1..n the first-round
            // neighbours' numbers sum to n + 1, with 1 first and 2 last. Larger powers of two
            // return the input list object itself, unpermuted.
            var length = numbers.Count;
            if (length == 0)
                return new List<int>();

            // length & length - 1 parses as length & (length - 1). It is zero only for powers of
            // two and for zero, which is handled above.
            if ((length & length - 1) != 0)
                throw new ArgumentException("Длина должна быть степенью двойки");

            if (length == 1)
                return new List<int> { numbers[0] };
            if (length == 2)
                return new List<int> { numbers[0], numbers[1] };
            // For a four-entry list a, b, c, d this gives a, d, c, b.
            if (length == 4)
                return new List<int> { numbers[0], numbers[3], numbers[2], numbers[1] };
            if (length == 8)
                return new List<int> { 1, 8, 5, 4, 3, 6, 7, 2 }
                    .Select(x => numbers[x - 1]).ToList();
            if (length == 16)
                return new List<int> { 1, 16, 9, 8, 5, 12, 13, 4, 3, 14, 11, 6, 7, 10, 15, 2 }
                    .Select(x => numbers[x - 1]).ToList();
            if (length == 32)
                return new List<int> { 1, 32, 17, 16, 9, 24, 25, 8, 5, 28, 21, 12, 13, 20, 29, 4, 3, 30, 19, 14, 11, 22, 27, 6, 7, 26, 23, 10, 15, 18, 31, 2 }
                    .Select(x => numbers[x - 1]).ToList();
            if (length == 64)
                return new List<int> { 1, 64, 33, 32, 17, 48, 49, 16, 9, 56, 41, 24, 25, 40, 57, 8, 5, 60, 37, 28, 21, 44, 53, 12, 13, 52, 45, 20, 29, 36, 61, 4, 3, 62, 35, 30, 19, 46, 51, 14, 11, 54, 43, 22, 27, 38, 59, 6, 7, 58, 39, 26, 23, 42, 55, 10, 15, 50, 47, 18, 31, 34, 63, 2 }
                    .Select(x => numbers[x - 1]).ToList();
            return numbers;
        }

        public static TournamentPair BuildLoosersBrackets(TournamentPair mainBrackets)
        {
            return mainBrackets;
        }

        /// <summary>
        /// Создает круговик
        /// </summary>
        /// <param name="categoryId">Id активной категории для которой строится сетка</param>
        /// <param name="res">Занятые места сетки. Key - место, Value - спортсмен</param>
        public static RoundRobin BuildRoundRobin(Guid categoryId, Dictionary<int, ShortSportsmanInfo> res)
        {
            // order numbers the matches as they are created. roundOrder is the round given to the
            // current person's next match; it counts up for one person and down for the next.
            var order = 1;
            var roundOrder = 1;
            var reverse = false;
            var roundRobin = new RoundRobin
            {
                Attendies = new List<RoundRobinAttendie>(),
                Rounds = new List<RoundRobinPair>()
            };
            // Persons are taken in the dictionary's enumeration order; BindInitialBrackets builds
            // that dictionary from sportsmen sorted by sortition number. Trace with A, B, C, D: A
            // gets A-B, A-C and A-D in rounds 1, 2 and 3. B counts down from 3, giving B-C in
            // round 3 and B-D in round 2. C starts at 1, giving C-D in round 1, and D adds
            // nothing, so no person plays twice in a round.
            foreach (var person in res.Keys.Select(key => res[key]))
            {
                if (reverse)
                {
                    // A reversing person counts down from count - 1, or from 3 when there are
                    // three entrants. With A, B, C the matches are A-B in round 1, A-C in round 2
                    // and B-C in round 3.
                    roundOrder = res.Count == 3 ? 3 : res.Count - 1;
                }
                else
                {
                    roundOrder = 1;
                }

                // Every attendee starts with no wins and with the last place, equal to the entrant
                // count.
                roundRobin.Attendies.Add(new RoundRobinAttendie
                {
                    TournamentPersonId = person.Id,
                    SortitionNumber = person.SortitionNumber,
                    Wins = 0,
                    Place = res.Count
                });
                // One candidate match per other competitor; the competitor's node becomes the
                // Right side.
                foreach (var pair in res.Where(p => p.Value.Id != person.Id)
                             .Select(competitor => new TournamentPair
                             {
                                 CategoryId = categoryId,
                                 PersonId = competitor.Value.Id,
                                 SortitionNumber = competitor.Value.SortitionNumber
                             }))
                {
                    var parent = new TournamentPair
                    {
                        CategoryId = categoryId,
                        Order = order,
                        NodeName = $"RR{order}"
                    };

                    var left = new TournamentPair
                    {
                        CategoryId = categoryId,
                        PersonId = person.Id,
                        Parent = parent,
                        SortitionNumber = person.SortitionNumber
                    };

                    // Only the reverse orientation can already exist, because every match made
                    // here has the current person on the Left. Skipping it keeps exactly one match
                    // per pair of people. roundOrder moves only when a match is added, so skipped
                    // pairs leave no gap in the rounds.
                    if (!IsInversePairAdded(roundRobin.Rounds, left, pair))
                    {
                        parent.Left = left;
                        parent.Right = pair;
                        pair.Parent = parent;

                        roundRobin.Rounds.Add(new RoundRobinPair
                        {
                            Round = roundOrder,
                            Pair = parent
                        });

                        order++;

                        if (reverse)
                        {
                            roundOrder--;
                        }
                        else
                        {
                            roundOrder++;
                        }
                    }
                }

                reverse = !reverse;
            }

            order = 1;
            // OrderByDescending is stable, so matches in the same round keep their creation order.
            // With A to D, A-D and B-C get 1 and 2, A-C and B-D get 3 and 4, and A-B and C-D get 5
            // and 6. NodeName keeps the creation number, so A-B stays RR1 while its Order becomes
            // 5.
            foreach (var round in roundRobin.Rounds.OrderByDescending(r => r.Round))
            {
                round.Pair.Order = order;
                order++;
            }

            // The list is replaced, so Rounds ends up sorted by the new Order.
            roundRobin.Rounds = roundRobin.Rounds.OrderBy(r => r.Pair.Order).ToList();

            return roundRobin;
        }

        /// <summary>
        /// True when some recorded match already has right on its Left side and left on its Right
        /// side, compared by PersonId. The same orientation is not checked.
        /// </summary>
        public static bool IsInversePairAdded(List<RoundRobinPair> rounds, TournamentPair left, TournamentPair right)
        {
            return rounds.Any(round => round.Pair.Left.PersonId == right.PersonId && round.Pair.Right.PersonId == left.PersonId);
        }

        /// <summary>
        /// Builds a tree for number entrants recursively. An even count splits into equal halves;
        /// an odd count above one puts number/2 + 1 on the Left and number/2 on the Right. One
        /// entrant makes a leaf holding the next id, and zero makes a childless empty node. Five
        /// entrants give (((a,b),c),(d,e)). Main-bracket places follow SetDepthAndPlace's table,
        /// except at depth 2: 3 when isOlimpic or this node's own count is 3, otherwise 4.
        /// </summary>
        public static TournamentPair GetNode(int number, bool ifSix, Guid[] ids, int depth, string nodeName = "", bool isMain = true, bool isOlimpic = false)
        {
            var place = 0;

            if (!isMain && depth == 0)
            {
                place = 3;
            }
            else if (isMain)
            {
                if (depth < 2)
                {
                    place = depth + 1;
                }
                else if (depth == 2 && (isOlimpic || number == 3))
                {
                    place = 3;
                }
                else if (depth == 2 && !isOlimpic)
                {
                    place = 4;
                }
                else
                {
                    place = (int)Math.Pow(2, depth - 1) + 1;
                }
            }

            var node = new TournamentPair
            {
                PersonId = Guid.Empty,
                Depth = depth,
                NodeName = nodeName,
                Place = place
            };

            if (number == 0) return node;

            var newNodeName = $"{nodeName}_{depth + 1}";

            if (number % 2 == 0)
            {
                // The recursive calls pass neither isMain nor isOlimpic. Every node below the root
                // therefore uses the defaults: main-bracket places with isOlimpic false.
                node.Left = GetNode(number / 2, false, ids, depth + 1, newNodeName + "L");
                node.Right = GetNode(number / 2, number == 6, ids, depth + 1, newNodeName + "R");
            }
            else
            {
                if (number == 1)
                {
                    _order = _order + 1;
                    // Leaves take ids in creation order. Left is built before Right at every
                    // level, so creation order is left-to-right order.
                    node.PersonId = ids[_order - 1];
                    return node;
                }

                var prev = number - 1;
                var next = number + 1;
                int order_odd;
                int order_even;
                if (ifSix || (prev / 2 % 2 == 0 && next / 2 % 2 != 0))
                {
                    order_even = number / 2;
                    order_odd = order_even + 1;
                    node.Left = GetNode(order_odd, false, ids, depth + 1, newNodeName + "L");
                    node.Right = GetNode(order_even, false, ids, depth + 1, newNodeName + "R");
                }
                else
                {
                    order_even = number / 2;
                    order_odd = order_even + 1;
                    node.Left = GetNode(order_odd, false, ids, depth + 1, newNodeName + "L");
                    node.Right = GetNode(order_even, false, ids, depth + 1, newNodeName + "R");
                }
            }

            return node;
        }

        /// <summary>
        /// Pre-order walk that points each node's Parent at the node above it; the root gets the
        /// parent argument, normally null. Trees from the builders lack these links until this
        /// runs, and GetNodeDepth and TraverseNodes depend on them.
        /// </summary>
        public static void SetParents(TournamentPair node, TournamentPair parent)
        {
            if (node == null)
                return;

            node.Parent = parent;
            SetParents(node.Left, node);
            node.Parent = parent;
            SetParents(node.Right, node);

        }

        /// <summary>
        /// Counts nodes, not edges, on the longest root-to-leaf path: null gives 0, a single leaf
        /// gives 1, and a root with two leaf children gives 2.
        /// </summary>
        public static int GetMaxDepth(TournamentPair node)
        {
            if (node == null)
            {
                return 0;
            }

            var leftDepth = 1 + GetMaxDepth(node.Left);
            var rightDepth = 1 + GetMaxDepth(node.Right);

            return leftDepth > rightDepth ? leftDepth : rightDepth;
        }

        /// <summary>
        /// Counts Parent links up to the root, so it depends on SetParents having run. The root
        /// gives 0 and its children give 1.
        /// </summary>
        public static int GetNodeDepth(TournamentPair node)
        {
            if (node.Parent == null)
            {
                return 0;
            }

            return 1 + GetNodeDepth(node.Parent);
        }

        /// <summary>
        /// True only for a node with no Parent, which is the root once parents are set.
        /// </summary>
        public static bool IsFinalRound(TournamentPair node)
        {
            return GetNodeDepth(node) == 0;
        }

        /// <summary>
        /// The loop finds the power of two just above x (top) and halves it to the one at or below
        /// x (bottom). The closer one wins and ties go to bottom: x = 5 gives 4, x = 6 gives 4 (2
        /// against 2), x = 7 gives 8, and x = 0 gives 0.
        /// </summary>
        public static int GetNearestPowOfTwo(int x)
        {
            var temp = x;
            var topPowNumber = 1;
            while (x > 0)
            {
                topPowNumber = topPowNumber << 1;
                x = x >> 1;
            }

            var top = topPowNumber;
            topPowNumber = topPowNumber >> 1;

            var bottom = topPowNumber;

            if (Math.Abs(temp - bottom) > Math.Abs(temp - top))
            {
                return top;
            }

            return bottom;
        }

        /// <summary>
        /// Largest power of two not above x: 5 gives 4, 8 gives 8, and 0 gives 0.
        /// </summary>
        public static int GetBottomPowOfTwo(int x)
        {
            var topPowNumber = 1;
            while (x > 0)
            {
                topPowNumber = topPowNumber << 1;
                x = x >> 1;
            }

            topPowNumber = topPowNumber >> 1;
            return topPowNumber;
        }

        /// <summary>
        /// Smallest power of two strictly above x, even when x already is one: 5 gives 8 and 4
        /// gives 8. Zero and negative values give 1, because the loop never runs.
        /// </summary>
        public static int GetTopPowOfTwo(int x)
        {
            var topPowNumber = 1;
            while (x > 0)
            {
                topPowNumber = topPowNumber << 1;
                x = x >> 1;
            }

            return topPowNumber;
        }

        /// <summary>
        /// x &amp; ~(x - 1) keeps only the lowest set bit, so it equals x exactly when x has a
        /// single set bit: 8 gives 8, while 6 gives 2. Zero is excluded explicitly.
        /// </summary>
        public static bool IsPowerOfTwo(int x)
        {
            return x != 0 && (x & ~(x - 1)) == x;
        }

        public static byte[] GetSerializedBrackets(TournamentPair brackets)
        {
            // A null tree gives null. Otherwise BinaryFormatter writes the object graph reachable
            // from the root, so every type in it has to be marked serializable.
            if (brackets == null) return null;

            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, brackets);
                return ms.GetBuffer();
            }
        }

        public static TournamentPair GetDeSerializedBrackets(byte[] byteArray)
        {
            // Null gives null. The cast throws InvalidCastException when the bytes hold a root of
            // another type.
            if (byteArray == null) return null;

            using (Stream ms = new MemoryStream(byteArray))
            {
                var formatter = new BinaryFormatter();
                return (TournamentPair)formatter.Deserialize(ms);
            }
        }

        public static byte[] GetSerializedExtraRounds(List<ExtraRound> rounds)
        {
            // Null gives null; otherwise the whole list and every bracket tree it holds are
            // written with BinaryFormatter.
            if (rounds == null) return null;

            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, rounds);
                return ms.GetBuffer();
            }
        }

        public static List<ExtraRound> GetDeSerializedExtraRounds(byte[] byteArray)
        {
            // Null gives null; the result is cast back to a list of ExtraRound.
            if (byteArray == null) return null;

            using (Stream ms = new MemoryStream(byteArray))
            {
                var formatter = new BinaryFormatter();
                return (List<ExtraRound>)formatter.Deserialize(ms);
            }
        }

        public static byte[] GetSerializedRoundRobin(RoundRobin roundRobin)
        {
            // Null gives null; attendees, rounds and their match trees are written with
            // BinaryFormatter.
            if (roundRobin == null) return null;

            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, roundRobin);
                return ms.GetBuffer();
            }
        }

        public static RoundRobin GetDeSerializedRoundRobin(byte[] byteArray)
        {
            // Null gives null; the result is cast back to RoundRobin.
            if (byteArray == null) return null;

            using (Stream ms = new MemoryStream(byteArray))
            {
                var formatter = new BinaryFormatter();
                return (RoundRobin)formatter.Deserialize(ms);
            }
        }

        /// <summary>
        /// Расставляет каждого спортсемна по решетке
        /// </summary>
        public static void SeedTournamentAttendies(TournamentPair brackets, IEnumerable<Guid> people)
        {
            // The option map is shared across all entrants, so each node remembers which side it
            // last sent someone to. Entrant i is placed by one root-to-leaf walk and receives
            // sortition number i + 1.
            var persons = (people as Guid[]) ?? people.ToArray();
            var nodeTraverseOption = new Dictionary<TournamentPair, NodeTraverseOption>();
            for (var i = 0; i < persons.Length; i++)
            {
                TraverseNodes(i, persons[i], brackets, ref nodeTraverseOption);
            }
        }

        /// <summary>
        /// Walks one entrant from node down to a free leaf. In state up an inner node sends the
        /// entrant Left and switches to down; in state down it sends Right and switches to up. A
        /// side whose child is numbered, or whose leaves are all numbered, is passed over for the
        /// other side without switching. On a four-leaf GetNode tree LL, LR, RL, RR the entrants
        /// land in LL, RL, LR, RR.
        /// </summary>
        public static void TraverseNodes(int number, Guid person, TournamentPair node, ref Dictionary<TournamentPair, NodeTraverseOption> nodeTraverseOption)
        {
            if (node == null)
                return;

            // Leaves that already carry a sortition number start out locked.
            var isNumberedLeaf = node.Left == null && node.Right == null && node.SortitionNumber > 0;

            if (!nodeTraverseOption.ContainsKey(node))
            {
                nodeTraverseOption.Add(node, new NodeTraverseOption
                {
                    Direction = "up",
                    IsLocked = isNumberedLeaf
                });
            }

            var opt = nodeTraverseOption[node];

            if (node.Left == null && node.Right == null)
            {
                node.SortitionNumber = number + 1;
                node.PersonId = person;

                opt.IsLocked = true;
                nodeTraverseOption[node] = opt;

                // Once both siblings are numbered, the parent is locked as well. This reads
                // Parent.Left and Parent.Right, so parents must be set and both children present.
                if (node.Parent != null && node.Parent.Left.SortitionNumber > 0 && node.Parent.Right.SortitionNumber > 0)
                    nodeTraverseOption[node.Parent].IsLocked = true;

                return;
            }

            var latestChilds = new List<TournamentPair>();


            if (opt.Direction == "up")
            {
                GetLatestLeafsOfTheTree(node.Left, ref latestChilds);

                // Left counts as full when its root is numbered or when every leaf beneath it is
                // numbered; in that case the entrant goes Right.
                if ((node.Left != null && node.Left.SortitionNumber > 0) || latestChilds.All(n => n.SortitionNumber > 0))
                {
                    TraverseNodes(number, person, node.Right, ref nodeTraverseOption);
                    opt.Direction = "up";
                }
                else
                {
                    TraverseNodes(number, person, node.Left, ref nodeTraverseOption);
                    opt.Direction = "down";
                }

                // After each visit the node's lock is reset to its leaf status, which is false for
                // inner nodes.
                opt.IsLocked = isNumberedLeaf;
                nodeTraverseOption[node] = opt;
            }
            else if (opt.Direction == "down")
            {
                GetLatestLeafsOfTheTree(node.Right, ref latestChilds);

                // The mirror of the up case: a full Right sends the entrant Left and keeps the
                // state down.
                if ((node.Right != null && node.Right.SortitionNumber > 0) || latestChilds.All(n => n.SortitionNumber > 0))
                {
                    TraverseNodes(number, person, node.Left, ref nodeTraverseOption);
                    opt.Direction = "down";
                }
                else
                {
                    TraverseNodes(number, person, node.Right, ref nodeTraverseOption);
                    opt.Direction = "up";
                }

                opt.IsLocked = isNumberedLeaf;
                nodeTraverseOption[node] = opt;
            }

        }

        /// <summary>
        /// Appends every childless node under node to the list, from left to right. node itself
        /// must not be null.
        /// </summary>
        private static void GetLatestLeafsOfTheTree(TournamentPair node, ref List<TournamentPair> latestChilds)
        {
            if (node.Left == null && node.Right == null)
            {
                latestChilds.Add(node);
            }

            if (node.Left != null)
            {
                GetLatestLeafsOfTheTree(node.Left, ref latestChilds);
            }

            if (node.Right != null)
            {
                GetLatestLeafsOfTheTree(node.Right, ref latestChilds);
            }
        }

        /// <summary>
        /// Pre-order walk that numbers leaves holding a real person 1, 2, 3… from left to right,
        /// continuing after any entries the table already holds. Hashtable.Add throws
        /// ArgumentException when a person appears twice or is already in the table.
        /// </summary>
        public static void GetInitialSortitionNumbers(TournamentPair brackets, ref Hashtable people)
        {
            if (brackets.PersonId != Guid.Empty && brackets.Left == null && brackets.Right == null)
            {
                people.Add(brackets.PersonId, people.Count + 1);
            }

            if (brackets.Left != null)
            {
                GetInitialSortitionNumbers(brackets.Left, ref people);
            }

            if (brackets.Right != null)
            {
                GetInitialSortitionNumbers(brackets.Right, ref people);
            }
        }

        /// <summary>
        /// Copies each attendee's own sortition number instead of counting. A null round robin
        /// leaves the table unchanged.
        /// </summary>
        public static void GetInitialSortitionNumbers(RoundRobin rRobin, ref Hashtable people)
        {
            if (rRobin == null)
            {
                return;
            }

            foreach (var attendie in rRobin.Attendies)
            {
                people.Add(attendie.TournamentPersonId, attendie.SortitionNumber);
            }
        }

        /// <summary>
        /// Устанавливает порядок ведения всех пар сетки
        /// </summary>
        /// <param name="pair">Пара с уровнем вложенности 0, для которой надо установить порядок ведения</param>
        /// <param name="order">Номер начтального ведения</param>
        public static void SetNodesOrder(TournamentPair pair, int order = 1)
        {
            // Gives matches consecutive Order values level by level, deepest level first and left
            // to right within a level. Every match therefore comes after the matches beneath it,
            // and the root gets the largest number.
            var nodes = new Dictionary<int, List<TournamentPair>>();

            // CollectNodes leaves out childless nodes below the root, so single-entrant leaves get
            // no Order here.
            CollectNodes(pair, 0, ref nodes);

            foreach (var key in nodes.Keys.OrderByDescending(k => k))
            {
                TournamentPair deferedPair = null;
                for (var i = 0; i < nodes[key].Count; i++)
                {
                    if (nodes[key][i] != null)
                    {
                        // From the second number on, a node whose Left child holds the number just
                        // given out is held back and numbered after the rest of its level.
                        // Example: the deeper level ended at 4 and this level's first node has
                        // Left.Order 4. That node is skipped, the next node gets 5, and the
                        // held-back node gets 6.
                        if (order > 1)
                        {
                            if (nodes[key][i]?.Left?.Order == (order - 1))
                            {
                                deferedPair = nodes[key][i];
                                continue;
                            }
                        }

                        nodes[key][i].Order = order;
                    }
                    order++;
                }

                if (deferedPair != null)
                {
                    deferedPair.Order = order;
                    order++;
                }
            }
        }

        /// <summary>
        /// Собирает все пары сетки по их уровню вложенности с включением доп. раундов. 
        /// </summary>
        /// <param name="category">Категория турнира, по которой надо собрать сетки</param>
        /// <param name="nodes">Пары сгруппированные по уровню вложенности, обновляемые за счет рекурсии</param>
        public static void CollectCategoryBracketNodes(TournamentCategory category, Dictionary<int, List<TournamentPair>> nodes)
        {
            // For round robin there is one list per round, keyed by round minus one, so round 1
            // lands at key 0; nodes.Add throws when a key already exists. For elimination the main
            // root sits under key -100, its children under 1 and deeper levels under 2, 3 and so
            // on. Consolation trees are then merged in under keys from -50 upward.
            if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)
            {
                foreach (var round in category.BracketsInfo.RoundRobin.Rounds.OrderByDescending(p => p.Round).Select(p => p.Round).Distinct())
                {
                    nodes.Add(round - 1,
                        category.BracketsInfo.RoundRobin.Rounds.Where(r => r.Round == round)
                            .Select(p => p.Pair).ToList());
                }
            }
            else
            {
                CollectNodes(category.BracketsInfo.Main, -100, ref nodes);

                CollectExternalRoundsNodes(nodes, category);
            }
        }

        /// <summary>
        /// Same grouping as the TournamentCategory overload, applied to a PatternCategory.
        /// </summary>
        public static void CollectCategoryBracketNodes(PatternCategory category, Dictionary<int, List<TournamentPair>> nodes)
        {
            if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin)
            {
                foreach (var round in category.BracketsInfo.RoundRobin.Rounds.OrderByDescending(p => p.Round).Select(p => p.Round).Distinct())
                {
                    nodes.Add(round - 1,
                        category.BracketsInfo.RoundRobin.Rounds.Where(r => r.Round == round)
                            .Select(p => p.Pair).ToList());
                }
            }
            else
            {
                CollectNodes(category.BracketsInfo.Main, -100, ref nodes);

                CollectExternalRoundsNodes(nodes, category);
            }
        }

        /// <summary>
        /// Присваивает PairId для всех пар 
        /// </summary>
        /// <param name="category">Категория турнира, для которой присваивается pairId</param>
        public static void SetCategoryBracketNodeIds(TournamentCategory category)
        {
            // Existing ids are kept and only empty ones get a new Guid, so repeated calls change
            // nothing. A round-robin category without a RoundRobin object falls through to the
            // tree branch, where SetPairId ignores a null Main.
            if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.RoundRobin &&
                category.BracketsInfo.RoundRobin != null)
            {
                foreach (var pair in category.BracketsInfo.RoundRobin.Rounds.OrderByDescending(p => p.Round).Select(p => p.Pair).Distinct())
                {
                    if (pair.Id == Guid.Empty)
                    {
                        pair.Id = Guid.NewGuid();
                    }
                }
            }
            else
            {
                SetPairId(category.BracketsInfo.Main);
                if (category.BracketsInfo.ExtraRounds != null && category.BracketsInfo.ExtraRounds.Count > 0)
                {
                    foreach (var round in category.BracketsInfo.ExtraRounds)
                    {
                        SetPairId(round.Brackets);
                    }
                }
            }
        }

        /// <summary>
        /// Присваивает с помощью рекурсии PairId для каждой пары, если его нет  
        /// </summary>
        /// <param name="pair">Пара, для которой устанавливается PairId</param>
        public static void SetPairId(TournamentPair pair)
        {
            // Descends by the same rule as CollectNodes: into Left only when Left has its own
            // Left, into Right only when Right has its own Right. Childless leaves keep an empty
            // Id, while every node that SetNodesOrder numbers gets one.
            if (pair != null && pair.Id == Guid.Empty)
            {
                pair.Id = Guid.NewGuid();
            }

            if (pair?.Left?.Left != null)
            {
                SetPairId(pair.Left);
            }

            if (pair?.Right?.Right != null)
            {
                SetPairId(pair.Right);
            }
        }
        /// <summary>
        /// Собирает одну общую сетку доп.сеток
        /// </summary>
        /// <param name="nodes">Пары сгруппированные по уровню вложенности, обновляемые за счет рекурсии</param>
        /// <param name="category">Категория турнира, по которой надо собрать сетки</param>
        public static void CollectExternalRoundsNodes(Dictionary<int, List<TournamentPair>> nodes, TournamentCategory category)
        {
            // Only the two consolation schemas and the one-third-place schema add extra rounds
            // here. Every extra round starts at the same base key: -50 for one round, count - 50
            // otherwise (-48 for two). Their levels are therefore merged into shared lists,
            // appended after anything already there.
            if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists
                || category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists
                || category.BracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace)
            {
                if (category.BracketsInfo.ExtraRounds != null && category.BracketsInfo.ExtraRounds.Count >= 1)
                {
                    var startPairLevel = category.BracketsInfo.ExtraRounds.Count;

                    foreach (var round in category.BracketsInfo.ExtraRounds)
                    {
                        var extraRoundNodes = new Dictionary<int, List<TournamentPair>>();
                        // A round whose Brackets is still null, as BindInitialBrackets creates for
                        // the consolation schemas, adds only an empty list under the base key.
                        CollectNodes(round.Brackets, startPairLevel == 1 ? -50 : startPairLevel - 50, ref extraRoundNodes);

                        foreach (var pair in extraRoundNodes)
                        {
                            if (!nodes.ContainsKey(pair.Key))
                            {
                                nodes.Add(pair.Key, new List<TournamentPair>());
                            }

                            nodes[pair.Key].AddRange(pair.Value);
                        }
                    }
                }
            }
        }

        public static void CollectExternalRoundsNodes(Dictionary<int, List<TournamentPair>> nodes, PatternCategory category)
        {
            // Same merging as the TournamentCategory overload, applied to a PatternCategory.
            if (category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromFinalists
                || category.BracketsInfo.ExecutionSchema == ExecutionSchema.СonsolationFromSemiFinalists
                || category.BracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationOneThirdPlace)
            {
                if (category.BracketsInfo.ExtraRounds != null && category.BracketsInfo.ExtraRounds.Count >= 1)
                {
                    var startPairLevel = category.BracketsInfo.ExtraRounds.Count;

                    foreach (var round in category.BracketsInfo.ExtraRounds)
                    {
                        var extraRoundNodes = new Dictionary<int, List<TournamentPair>>();
                        CollectNodes(round.Brackets, startPairLevel == 1 ? -50 : startPairLevel - 50, ref extraRoundNodes);

                        foreach (var pair in extraRoundNodes)
                        {
                            if (!nodes.ContainsKey(pair.Key))
                            {
                                nodes.Add(pair.Key, new List<TournamentPair>());
                            }

                            nodes[pair.Key].AddRange(pair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds pair to its level, then recurses into Left only when Left has a Left child and into
        /// Right only when Right has a Right child. Level -100 is followed by 1; any other start is
        /// followed by start + 1. A null pair still creates an empty list for its level.
        /// </summary>
        public static void CollectNodes(TournamentPair pair, int pairlevel, ref Dictionary<int, List<TournamentPair>> nodes)
        {
            if (!nodes.ContainsKey(pairlevel))
            {
                nodes.Add(pairlevel, new List<TournamentPair>());
            }

            if (pair != null)
                nodes[pairlevel].Add(pair);

            if (pair?.Left?.Left != null)
            {
                CollectNodes(pair.Left, (pairlevel == -100) ? 1 : pairlevel + 1, ref nodes);
            }

            if (pair?.Right?.Right != null)
            {
                CollectNodes(pair.Right, (pairlevel == -100) ? 1 : pairlevel + 1, ref nodes);
            }
        }

        /// <summary>
        /// Like CollectNodes, but it visits every non-null child, leaves included, and it adds even
        /// a null pair to the list.
        /// </summary>
        public static void CollectFullNodes(TournamentPair pair, int pairlevel, ref Dictionary<int, List<TournamentPair>> nodes)
        {
            if (!nodes.ContainsKey(pairlevel))
            {
                nodes.Add(pairlevel, new List<TournamentPair>());
            }

            nodes[pairlevel].Add(pair);

            if (pair?.Left != null)
            {
                CollectFullNodes(pair.Left, (pairlevel == -100) ? 1 : pairlevel + 1, ref nodes);
            }

            if (pair?.Right != null)
            {
                CollectFullNodes(pair.Right, (pairlevel == -100) ? 1 : pairlevel + 1, ref nodes);
            }
        }

        /// <summary>
        /// Pre-order search by PersonId that stops descending below a match but keeps scanning
        /// other branches, so with several matches result ends as the last one met. Searching for
        /// Guid.Empty on a built bracket hits the root at once, since inner nodes carry an empty
        /// PersonId. result keeps its incoming value when nothing matches.
        /// </summary>
        public static void FindNodeById(TournamentPair node, Guid id, ref TournamentPair result)
        {
            if (node.PersonId == id)
            {
                result = node;
                return;
            }

            if (node.Left != null)
            {
                FindNodeById(node.Left, id, ref result);
            }

            if (node.Right != null)
            {
                FindNodeById(node.Right, id, ref result);
            }
        }

        /// <summary>
        /// Same search, but by pair Id; nodes that SetPairId never reached still carry Guid.Empty.
        /// </summary>
        public static void FindNodeByPairId(TournamentPair node, Guid id, ref TournamentPair result)
        {
            if (node.Id == id)
            {
                result = node;
                return;
            }

            if (node.Left != null)
            {
                FindNodeByPairId(node.Left, id, ref result);
            }

            if (node.Right != null)
            {
                FindNodeByPairId(node.Right, id, ref result);
            }
        }

        /// <summary>
        /// Compares names trimmed and lower-cased, so "m0_1l " matches "M0_1L". Every visited node
        /// needs a non-null NodeName.
        /// </summary>
        public static void FindNodeByName(TournamentPair node, string name, ref TournamentPair result)
        {
            if (node.NodeName.Trim().ToLower() == name.Trim().ToLower())
            {
                result = node;
                return;
            }

            if (node.Left != null)
            {
                FindNodeByName(node.Left, name, ref result);
            }

            if (node.Right != null)
            {
                FindNodeByName(node.Right, name, ref result);
            }
        }

        /// <summary>
        /// Быстрый свап нод
        /// </summary>
        public static void SwapNodes(TournamentPair bracket, List<Guid> ids)
        {
            // Exchanges only PersonId between the nodes holding ids[0] and ids[1]; SortitionNumber
            // and the tree shape stay as they are. If either id is absent, first or second stays
            // null and the swap throws NullReferenceException.
            TournamentPair first = null;
            TournamentPair second = null;

            FindNodeById(bracket, ids[0], ref first);
            FindNodeById(bracket, ids[1], ref second);

            var buffer = first.PersonId;
            first.PersonId = second.PersonId;
            second.PersonId = buffer;
        }

        public static TournamentPair GetTournamentPairs(BracketNode node, TournamentPair parent = null)
        {
            // Copies a BracketNode template into a fresh TournamentPair tree with empty persons,
            // carrying over depth, name, place, order and loser node name. Parent is linked during
            // the copy, so no SetParents call is needed afterwards.
            var result = new TournamentPair
            {
                PersonId = Guid.Empty,
                Depth = node.Depth,
                NodeName = node.Name,
                Place = node.Place,
                Order = node.Order,
                Parent = parent,
                LoserNodeName = node.LoserParentNodeName
            };

            if (node.Left != null)
            {
                result.Left = GetTournamentPairs(node.Left, result);
            }

            if (node.Right != null)
            {
                result.Right = GetTournamentPairs(node.Right, result);
            }

            return result;
        }

        /// <summary>
        /// Связывает брекеты типизированно. Для добавления новой сетки просто добавляется метод.
        /// </summary>
        public static void BindInitialBrackets(TournamentCategory category, BracketGenerationType defaultGenerationType,
            ExecutionSchema defaultExecutionSchema, bool useManualSortition)
        {
            // The switch reads the category's own ExecutionSchema. defaultExecutionSchema is used
            // only in the default branch, while defaultGenerationType feeds every elimination
            // build.
            var sportsmenInfo = category.BracketsInfo.SportsmenInfo;
            Dictionary<string, List<Guid>> teamPlayerPairs = null;

            // Team-to-players map for TournamentTreeOptimizer. With manual sortition it stays null
            // and the builders skip the optimizer.
            if (!useManualSortition)
                teamPlayerPairs = GetTeamPlayersMapping(sportsmenInfo);

            // With no sportsmen nothing is rebuilt, and the category keeps whatever brackets it
            // already holds.
            if (sportsmenInfo.Count > 0)
            {
                var extraRounds = new List<ExtraRound>();

                switch (category.BracketsInfo.ExecutionSchema)
                {
                    case ExecutionSchema.SingleEliminationTwoThirdPlaces:
                        // Built with the two-third-places schema, so depth-2 nodes get place 3 and
                        // no extra round is created.
                        category.BracketsInfo.Main = BuildBrackets(category.Id, sportsmenInfo.Select(p => p.Id).ToArray(), 
                            defaultGenerationType, ExecutionSchema.SingleEliminationTwoThirdPlaces, true, teamPlayerPairs);
                        category.BracketsInfo.ExtraRounds = null;
                        category.BracketsInfo.RoundRobin = null;
                        break;
                    case ExecutionSchema.RoundRobin:
                        // Keyed by sortition number, so two sportsmen sharing a number make
                        // ToDictionary throw ArgumentException.
                        var roundRobinSportsmenInfo = sportsmenInfo.OrderBy(p => p.SortitionNumber).ToDictionary(p => p.SortitionNumber);

                        category.BracketsInfo.RoundRobin = BuildRoundRobin(category.Id, roundRobinSportsmenInfo);
                        category.BracketsInfo.Main = null;
                        category.BracketsInfo.ExtraRounds = null;
                        break;
                    case ExecutionSchema.СonsolationFromFinalists:
                        category.BracketsInfo.Main = BuildBrackets(category.Id, sportsmenInfo.Select(p => p.Id).ToArray(),
                            defaultGenerationType, ExecutionSchema.СonsolationFromFinalists, true, teamPlayerPairs);

                        extraRounds = new List<ExtraRound>();

                        // Two consolation rounds are added only for more than three sportsmen, and
                        // their Brackets stay null here.
                        if (category.BracketsInfo.SportsmenInfo.Count > 3)
                        {
                            extraRounds.Add(new ExtraRound
                            {
                                Brackets = null,
                                Description = "Утешение от финалистов (B)",
                                OrderBeforeFinal = true,
                                HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (B)"
                            });

                            extraRounds.Add(new ExtraRound
                            {
                                Brackets = null,
                                Description = "Утешение от финалистов (A)",
                                OrderBeforeFinal = true,
                                HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (А)"
                            });
                        }

                        category.BracketsInfo.ExtraRounds = extraRounds;
                        category.BracketsInfo.RoundRobin = null;
                        break;
                    case ExecutionSchema.СonsolationFromSemiFinalists:
                        category.BracketsInfo.Main = BuildBrackets(category.Id, sportsmenInfo.Select(p => p.Id).ToArray(),
                            defaultGenerationType, ExecutionSchema.СonsolationFromSemiFinalists, true, teamPlayerPairs);

                        extraRounds = new List<ExtraRound>();

                        // One consolation round is added for more than four sportsmen and a second
                        // for more than five, again with null Brackets.
                        if (category.BracketsInfo.SportsmenInfo.Count > 4)
                        {
                            extraRounds.Add(new ExtraRound
                            {
                                Brackets = null,
                                Description = "Утешение от полуфиналистов (A)",
                                OrderBeforeFinal = true,
                                HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (А)"
                            });

                            if (category.BracketsInfo.SportsmenInfo.Count > 5)
                            {
                                extraRounds.Add(new ExtraRound
                                {
                                    Brackets = null,
                                    Description = "Утешение от полуфиналистов (B)",
                                    OrderBeforeFinal = true,
                                    HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА В ГРУППЕ (B)"
                                });
                            }
                        }

                        category.BracketsInfo.ExtraRounds = extraRounds;
                        category.BracketsInfo.RoundRobin = null;
                        break;
                    default:
                        // The default schema decides the depth-2 places, e.g. 4 under
                        // SingleEliminationOneThirdPlace.
                        category.BracketsInfo.Main = BuildBrackets(category.Id, sportsmenInfo.Select(p => p.Id).ToArray(),
                            defaultGenerationType, defaultExecutionSchema, true, teamPlayerPairs);
                        category.BracketsInfo.ExtraRounds = null;

                        // For more than three sportsmen a separate third-place bracket is built:
                        // root "Th0" with place 3 and two empty leaves "Th0_1L" and "Th0_1R". As a
                        // non-main bracket it is not seeded.
                        if (category.BracketsInfo.SportsmenInfo.Count > 3)
                        {
                            extraRounds = new List<ExtraRound>();

                            extraRounds.Add(new ExtraRound
                            {
                                Brackets = BuildEqualGapSeedingBrackets(new[] { Guid.Empty, Guid.Empty }, "Th", false),
                                Description = "Поединок за 3-е место",
                                OrderBeforeFinal = true,
                                HeaderText = "ПОЕДИНОК ЗА 3-Е МЕСТО"
                            });

                            category.BracketsInfo.ExtraRounds = extraRounds;
                        }

                        category.BracketsInfo.RoundRobin = null;

                        break;
                }
            }
        }

        public static void BindInitialBrackets(PatternCategory category, BracketGenerationType defaultGenerationType,
            ExecutionSchema defaultExecutionSchema, bool useManualSortition)
        {
            // Unlike the TournamentCategory overload, this one branches on defaultExecutionSchema
            // and never builds round-robin or consolation rounds. The two-third-places case gets
            // no extra round; every other schema gets the same third-place bracket for more than
            // three sportsmen.
            var sportsmenInfo = category.BracketsInfo.SportsmenInfo;
            Dictionary<string, List<Guid>> teamPlayerPairs = null;

            if (!useManualSortition)
                teamPlayerPairs = GetTeamPlayersMapping(sportsmenInfo);

            if (sportsmenInfo.Count > 0)
            {
                var extraRounds = new List<ExtraRound>();

                if (defaultExecutionSchema == ExecutionSchema.SingleEliminationTwoThirdPlaces)
                {
                    category.BracketsInfo.Main = BuildBrackets(category.Id, sportsmenInfo.Select(p => p.Id).ToArray(), 
                        defaultGenerationType, ExecutionSchema.SingleEliminationTwoThirdPlaces, true, teamPlayerPairs);

                    category.BracketsInfo.ExtraRounds = null;
                    category.BracketsInfo.RoundRobin = null;
                }
                else
                {
                    category.BracketsInfo.Main = BuildBrackets(category.Id, sportsmenInfo.Select(p => p.Id).ToArray(),
                        defaultGenerationType, defaultExecutionSchema, true, teamPlayerPairs);
                    category.BracketsInfo.ExtraRounds = null;

                    if (category.BracketsInfo.SportsmenInfo.Count > 3)
                    {
                        extraRounds = new List<ExtraRound>();

                        extraRounds.Add(new ExtraRound
                        {
                            Brackets = BuildEqualGapSeedingBrackets(new[] { Guid.Empty, Guid.Empty }, "Th", false),
                            Description = "Определение 3-го места",
                            OrderBeforeFinal = true,
                            HeaderText = "ОПРЕДЕЛЕНИЕ 3-ГО МЕСТА"
                        });

                        category.BracketsInfo.ExtraRounds = extraRounds;
                    }

                    category.BracketsInfo.RoundRobin = null;
                }
            }
        }

        public static void SetExecutionOrder(TournamentCategory category)
        {
            // Numbers the main tree from 1. When there is exactly one extra round with a tree,
            // that tree's root takes the main root's number and the main root moves one later.
            // With 8 sportsmen the main matches take 1 to 7, then the third-place match becomes 7
            // and the final 8. Only the extra root's Order changes; nodes beneath it keep theirs.
            if (category.BracketsInfo.Main != null)
            {
                SetNodesOrder(category.BracketsInfo.Main, 1);

                var maxOrder = category.BracketsInfo.Main.Order;

                if (category.BracketsInfo.ExtraRounds != null && category.BracketsInfo.ExtraRounds.Count == 1 &&
                    category.BracketsInfo.ExtraRounds[0].Brackets != null)
                {
                    category.BracketsInfo.ExtraRounds[0].Brackets.Order = maxOrder;
                    category.BracketsInfo.Main.Order = maxOrder + 1;
                }
            }
        }

        public static void SetExecutionOrder(PatternCategory category)
        {
            // Same ordering as the TournamentCategory overload, applied to a PatternCategory.
            if (category.BracketsInfo.Main != null)
            {
                SetNodesOrder(category.BracketsInfo.Main, 1);

                var maxOrder = category.BracketsInfo.Main.Order;

                if (category.BracketsInfo.ExtraRounds != null && category.BracketsInfo.ExtraRounds.Count == 1 &&
                    category.BracketsInfo.ExtraRounds[0].Brackets != null)
                {
                    category.BracketsInfo.ExtraRounds[0].Brackets.Order = maxOrder;
                    category.BracketsInfo.Main.Order = maxOrder + 1;
                }
            }
        }

        public static Dictionary<string, List<Guid>> GetTeamPlayersMapping(List<ShortSportsmanInfo> sportsmenInfo)
        {
            // Groups sportsmen by Team, skipping null or empty teams; each value lists the member
            // Ids in input order. Team names are compared as exact strings, so names that differ
            // only in case form separate groups.
            return sportsmenInfo
                .Where(s => !string.IsNullOrEmpty(s.Team))
                .GroupBy(s => s.Team)
                .ToDictionary(g => g.Key, g => g.Select(s => s.Id).ToList());
        }
    }
}
