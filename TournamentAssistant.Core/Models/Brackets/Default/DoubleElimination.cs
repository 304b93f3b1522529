/*
 * Builds fixed two-sided trees of BracketNode objects for two to seven entrants, one static method
 * per size, and each call allocates a new tree whose root is named F0. F0.Left is a main side with
 * one leaf per entrant, and F0.Right is a side whose leaves are the nodes named by the main
 * matches' LoserParentNodeName values. Order numbers every match from 1 up to F0's Order without
 * gaps, mixing the two sides, and each child's Depth is its parent's plus one, with Place always
 * Depth plus one. Main-side leaves keep Order 0 and no LoserParentNodeName.
 */
namespace TournamentAssistant.Core.Models.Brackets.Default
{
    /// <summary>
    /// Holds no state, and each method returns one literal tree. Every tree here keeps these rules:
    /// each main-side node with children, other than F0, names exactly one distinct leaf on the
    /// F0.Right side; the number in that leaf's name equals the naming match's Order (L1 from Order
    /// 1, the 6 in L0_L6 from Order 6); and the nearest node at or above that leaf with a nonzero
    /// Order has a larger Order than the naming match.
    /// </summary>
    public class DoubleElimination
    {
        /// <summary>
        /// Two entrants give three matches. M0 (Order 1) pairs the slots M0_1L and M0_1R, and its
        /// LoserParentNodeName points at L1. F0 (Order 3) pairs M0 with L1, which is the whole
        /// F0.Right side and also a leaf.
        /// </summary>
        public static BracketNode Get2TeamsBrackets()
        {
            // L1 is the only leaf in any of these trees with a nonzero Order (2), so here a
            // nonzero Order alone does not mean a node has children. Sorting by Order puts the two
            // Order-0 slots first, then M0, L1 and F0.
            return new BracketNode()
            {
                Name = "F0",
                Depth = 0,
                Order = 3,
                Place = 1,
                Left = new BracketNode
                {
                    Name = "M0",
                    Depth = 1,
                    Order = 1,
                    Place = 2,
                    LoserParentNodeName = "L1",
                    Left = new BracketNode()
                    {
                        Name = "M0_1L",
                        Depth = 2,
                        Place = 3
                    },
                    Right = new BracketNode()
                    {
                        Name = "M0_1R",
                        Depth = 2,
                        Place = 3
                    }
                },
                Right = new BracketNode
                {
                    Name = "L1",
                    Depth = 1,
                    Order = 2,
                    Place = 2
                }
            };
        }

        /// <summary>
        /// Three entrants make the main side lopsided. M0_1L (Order 1) pairs the depth-3 slots
        /// M0_1L_2L and M0_1L_2R, while M0_1R is a depth-2 slot joined with M0_1L under M0 (Order
        /// 2). The three slots therefore get Place 4, 4 and 3 from their depths alone.
        /// </summary>
        public static BracketNode Get3TeamsBrackets()
        {
            // Trace of the Orders: M0_1L at 1 names L1, M0 at 2 names L2, and L0 at 3 holds both
            // as leaves, so it comes after both naming matches. F0 at 4 pairs M0 with L0. Unlike
            // the two-team tree, F0.Right here is a match over two leaves.
            return new BracketNode()
            {
                Name = "F0",
                Depth = 0,
                Order = 4,
                Place = 1,
                Left = new BracketNode
                {
                    Name = "M0",
                    Depth = 1,
                    Order = 2,
                    Place = 2,
                    LoserParentNodeName = "L2",
                    Left = new BracketNode
                    {
                        Name = "M0_1L",
                        Depth = 2,
                        Order = 1,
                        Place = 3,
                        LoserParentNodeName = "L1",
                        Left = new BracketNode
                        {
                            Name = "M0_1L_2L",
                            Depth = 3,
                            Place = 4
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1L_2R",
                            Depth = 3,
                            Place = 4
                        }
                    },
                    Right = new BracketNode
                    {
                        Name = "M0_1R",
                        Depth = 2,
                        Place = 3
                    }
                },
                Right = new BracketNode
                {
                    Name = "L0",
                    Depth = 1,
                    Order = 3,
                    Place = 2,
                    Left = new BracketNode
                    {
                        Name = "L1",
                        Depth = 2,
                        Place = 3
                    },
                    Right = new BracketNode
                    {
                        Name = "L2",
                        Depth = 2,
                        Place = 3
                    }
                }
            };
        }

        /// <summary>
        /// Four entrants give a balanced main side. M0_1L (Order 1) and M0_1R (Order 2) each pair
        /// two depth-3 slots and feed M0 (Order 4). They name L1, L2 and L4 in turn, and no leaf is
        /// called L3 because Order 3 belongs to a match on the F0.Right side.
        /// </summary>
        public static BracketNode Get4TeamsBrackets()
        {
            // On the F0.Right side, L0_L1L2 (Order 3) pairs L1 and L2 right after both of their
            // naming matches. L0 (Order 5) then pairs it with the leaf L4, after M0's Order 4, and
            // F0 takes 6. The Orders alternate sides as 1 and 2 main, 3 right, 4 main, 5 right.
            return new BracketNode()
            {
                Name = "F0",
                Depth = 0,
                Order = 6,
                Place = 1,
                Left = new BracketNode
                {
                    Name = "M0",
                    Depth = 1,
                    Order = 4,
                    Place = 2,
                    LoserParentNodeName = "L4",
                    Left = new BracketNode
                    {
                        Name = "M0_1L",
                        Depth = 2,
                        Order = 1,
                        Place = 3,
                        LoserParentNodeName = "L1",
                        Left = new BracketNode
                        {
                            Name = "M0_1L_2L",
                            Depth = 3,
                            Place = 4
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1L_2R",
                            Depth = 3,
                            Place = 4
                        }
                    },
                    Right = new BracketNode
                    {
                        Name = "M0_1R",
                        Depth = 2,
                        Order = 2,
                        Place = 3,
                        LoserParentNodeName = "L2",
                        Left = new BracketNode
                        {
                            Name = "M0_1R_2L",
                            Depth = 3,
                            Place = 4
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1R_2R",
                            Depth = 3,
                            Place = 4
                        }
                    }
                },
                Right = new BracketNode
                {
                    Name = "L0",
                    Depth = 1,
                    Order = 5,
                    Place = 2,
                    Left = new BracketNode
                    {
                        Name = "L0_L1L2",
                        Depth = 2,
                        Order = 3,
                        Place = 3,
                        Left = new BracketNode
                        {
                            Name = "L1",
                            Depth = 3,
                            Place = 4
                        },
                        Right = new BracketNode
                        {
                            Name = "L2",
                            Depth = 3,
                            Place = 4
                        }
                    },
                    Right = new BracketNode
                    {
                        Name = "L4",
                        Depth = 2,
                        Place = 3
                    }
                }
            };
        }

        /// <summary>
        /// Five entrants put one more level under M0_1L. M0_1L_2L (Order 1) pairs two depth-4
        /// slots, and M0_1L (Order 3) pairs M0_1L_2L with the slot M0_1L_2R. M0_1R (Order 2) pairs
        /// two depth-3 slots, and M0 is Order 6, so the main side has slots at depths 3 and 4.
        /// </summary>
        public static BracketNode Get5TeamsBrackets()
        {
            // On the F0.Right side, L1L2 (4) pairs L1 and L2, L3_L1L2 (5) pairs L1L2 with L3, and
            // L0 (7) pairs the leaf L0_L6 with L3_L1L2. M0's LoserParentNodeName is the full
            // string L0_L6, not L6. L0's leaf is on its left and its subtree on its right, the
            // reverse of the four-, six- and seven-team trees.
            return new BracketNode()
            {
                Name = "F0",
                Depth = 0,
                Order = 8,
                Place = 1,
                Left = new BracketNode
                {
                    Name = "M0",
                    Depth = 1,
                    Order = 6,
                    Place = 2,
                    LoserParentNodeName = "L0_L6",
                    Left = new BracketNode
                    {
                        Name = "M0_1L",
                        Depth = 2,
                        Order = 3,
                        Place = 3,
                        LoserParentNodeName = "L3",
                        Left = new BracketNode
                        {
                            Name = "M0_1L_2L",
                            Depth = 3,
                            Order = 1,
                            Place = 4,
                            LoserParentNodeName = "L1",
                            Left = new BracketNode
                            {
                                Name = "M0_1L_2L_3L",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode
                            {
                                Name = "M0_1L_2L_3R",
                                Depth = 4,
                                Place = 5
                            }
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1L_2R",
                            Depth = 3,
                            Place = 4
                        }
                    },
                    Right = new BracketNode
                    {
                        Name = "M0_1R",
                        Depth = 2,
                        Order = 2,
                        Place = 3,
                        LoserParentNodeName = "L2",
                        Left = new BracketNode
                        {
                            Name = "M0_1R_2L",
                            Depth = 3,
                            Place = 4
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1R_2R",
                            Depth = 3,
                            Place = 4
                        }
                    }
                },
                Right = new BracketNode
                {
                    Name = "L0",
                    Depth = 1,
                    Order = 7,
                    Place = 2,
                    Left = new BracketNode
                    {
                        Name = "L0_L6",
                        Depth = 2,
                        Place = 3,
                    },
                    Right = new BracketNode
                    {
                        Name = "L3_L1L2",
                        Depth = 2,
                        Order = 5,
                        Place = 3,
                        Left = new BracketNode
                        {
                            Name = "L1L2",
                            Depth = 3,
                            Order = 4,
                            Place = 4,
                            Left = new BracketNode
                            {
                                Name = "L1",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode
                            {
                                Name = "L2",
                                Depth = 4,
                                Place = 5
                            }

                        },
                        Right = new BracketNode()
                        {
                            Name = "L3",
                            Depth = 3,
                            Place = 4
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Six entrants repeat the five-team M0_1L shape under both halves. M0_1L_2L (Order 1) and
        /// M0_1R_2L (Order 2) each pair two depth-4 slots. M0_1L (3) and M0_1R (4) add the depth-3
        /// slots M0_1L_2R and M0_1R_2R, and M0 takes Order 8 and names L8.
        /// </summary>
        public static BracketNode Get6TeamsBrackets()
        {
            // The F0.Right side pairs its leaves step by step: L1L2 (5) and L3L4 (6) feed L1L2L3L4
            // (7), which L0 (9) pairs with L8, and F0 is 10. As a check of the Order rule, L3L4 at
            // 6 comes after M0_1L at 3 and M0_1R at 4, which name L3 and L4.
            return new BracketNode()
            {
                Name = "F0",
                Depth = 0,
                Order = 10,
                Place = 1,
                Left = new BracketNode
                {
                    Name = "M0",
                    Depth = 1,
                    Order = 8,
                    Place = 2,
                    LoserParentNodeName = "L8",
                    Left = new BracketNode
                    {
                        Name = "M0_1L",
                        Depth = 2,
                        Order = 3,
                        Place = 3,
                        LoserParentNodeName = "L3",
                        Left = new BracketNode
                        {
                            Name = "M0_1L_2L",
                            Depth = 3,
                            Order = 1,
                            Place = 4,
                            LoserParentNodeName = "L1",
                            Left = new BracketNode
                            {
                                Name = "M0_1L_2L_3L",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode
                            {
                                Name = "M0_1L_2L_3R",
                                Depth = 4,
                                Place = 5
                            }
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1L_2R",
                            Depth = 3,
                            Place = 4
                        }
                    },
                    Right = new BracketNode
                    {
                        Name = "M0_1R",
                        Depth = 2,
                        Order = 4,
                        Place = 3,
                        LoserParentNodeName = "L4",
                        Left = new BracketNode
                        {
                            Name = "M0_1R_2L",
                            Depth = 3,
                            Order = 2,
                            Place = 4,
                            LoserParentNodeName = "L2",
                            Left = new BracketNode()
                            {
                                Name = "M0_1R_2L_3L",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode()
                            {
                                Name = "M0_1R_2L_3R",
                                Depth = 4,
                                Place = 5
                            }
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1R_2R",
                            Depth = 3,
                            Place = 4
                        }
                    }
                },
                Right = new BracketNode
                {
                    Name = "L0",
                    Depth = 1,
                    Order = 9,
                    Place = 2,
                    Left = new BracketNode
                    {
                        Name = "L1L2L3L4",
                        Depth = 2,
                        Order = 7,
                        Place = 3,
                        Left = new BracketNode
                        {
                            Name = "L1L2",
                            Depth = 3,
                            Order = 5,
                            Place = 4,
                            Left = new BracketNode()
                            {
                                Name = "L1",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode()
                            {
                                Name = "L2",
                                Depth = 4,
                                Place = 5
                            }
                        },
                        Right = new BracketNode
                        {
                            Name = "L3L4",
                            Depth = 3,
                            Order = 6,
                            Place = 4,
                            Left = new BracketNode()
                            {
                                Name = "L3",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode()
                            {
                                Name = "L4",
                                Depth = 4,
                                Place = 5
                            }
                        }
                    },
                    Right = new BracketNode()
                    {
                        Name = "L8",
                        Depth = 2,
                        Place = 3
                    }
                }
            };
        }

        /// <summary>
        /// Seven entrants fill three of the four depth-3 positions with matches. M0_1L_2L (1),
        /// M0_1L_2R (2) and M0_1R_2L (3) each pair two depth-4 slots, while M0_1R_2R stays a
        /// depth-3 slot. M0_1L (5) and M0_1R (6) sit above them, and M0 is 10, naming L10.
        /// </summary>
        public static BracketNode Get7TeamsBrackets()
        {
            // L2 and L3 sit at Depth 5 under L2L3 (Order 4), one level below any main-side slot.
            // L1L2L3 (7) pairs L1 with L2L3, L5L6 (8) pairs L5 and L6, L9 (9) pairs those two, L0
            // (11) pairs L9 with L10, and F0 is 12. In this tree, L9 and L0 are the only
            // L-plus-number names on nodes with children, and no LoserParentNodeName names either
            // of them.
            return new BracketNode()
            {
                Name = "F0",
                Depth = 0,
                Order = 12,
                Place = 1,
                Left = new BracketNode
                {
                    Name = "M0",
                    Depth = 1,
                    Order = 10,
                    Place = 2,
                    LoserParentNodeName = "L10",
                    Left = new BracketNode
                    {
                        Name = "M0_1L",
                        Depth = 2,
                        Order = 5,
                        Place = 3,
                        LoserParentNodeName = "L5",
                        Left = new BracketNode
                        {
                            Name = "M0_1L_2L",
                            Depth = 3,
                            Order = 1,
                            Place = 4,
                            LoserParentNodeName = "L1",
                            Left = new BracketNode
                            {
                                Name = "M0_1L_2L_3L",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode
                            {
                                Name = "M0_1L_2L_3R",
                                Depth = 4,
                                Place = 5
                            }
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1L_2R",
                            Depth = 3,
                            Order = 2,
                            Place = 4,
                            LoserParentNodeName = "L2",
                            Left = new BracketNode
                            {
                                Name = "M0_1L_2R_3L",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode
                            {
                                Name = "M0_1L_2R_3R",
                                Depth = 4,
                                Place = 5
                            }
                        }
                    },
                    Right = new BracketNode
                    {
                        Name = "M0_1R",
                        Depth = 2,
                        Order = 6,
                        Place = 3,
                        LoserParentNodeName = "L6",
                        Left = new BracketNode
                        {
                            Name = "M0_1R_2L",
                            Depth = 3,
                            Order = 3,
                            Place = 4,
                            LoserParentNodeName = "L3",
                            Left = new BracketNode()
                            {
                                Name = "M0_1R_2L_3L",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode()
                            {
                                Name = "M0_1R_2L_3R",
                                Depth = 4,
                                Place = 5
                            }
                        },
                        Right = new BracketNode
                        {
                            Name = "M0_1R_2R",
                            Depth = 3,
                            Place = 4
                        }
                    }
                },
                Right = new BracketNode
                {
                    Name = "L0",
                    Depth = 1,
                    Order = 11,
                    Place = 2,
                    Left = new BracketNode
                    {
                        Name = "L9",
                        Depth = 2,
                        Order = 9,
                        Place = 3,
                        Left = new BracketNode
                        {
                            Name = "L1L2L3",
                            Depth = 3,
                            Order = 7,
                            Place = 4,
                            Left = new BracketNode
                            {
                                Name = "L1",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode
                            {
                                Name = "L2L3",
                                Depth = 4,
                                Order = 4,
                                Place = 5,
                                Left = new BracketNode()
                                {
                                    Name = "L2",
                                    Depth = 5,
                                    Place = 6
                                },
                                Right = new BracketNode()
                                {
                                    Name = "L3",
                                    Depth = 5,
                                    Place = 6
                                }
                            }
                        },
                        Right = new BracketNode
                        {
                            Name = "L5L6",
                            Depth = 3,
                            Order = 8,
                            Place = 4,
                            Left = new BracketNode()
                            {
                                Name = "L5",
                                Depth = 4,
                                Place = 5
                            },
                            Right = new BracketNode()
                            {
                                Name = "L6",
                                Depth = 4,
                                Place = 5
                            }
                        }
                    },
                    Right = new BracketNode()
                    {
                        Name = "L10",
                        Depth = 2,
                        Place = 3
                    }
                }
            };
        }
    }
}
