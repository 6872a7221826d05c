/*
 * Unit tests for the puzzle rules: block kinds, drop balancing, move counting, hex neighbours,
 * grouping, board serialisation, the auto-battle picker, chain and rock locks, and seeded random
 * draws. Most objects are built on the inactive `off` GameObject, so their components get no
 * `Awake` or `Update` while being set up by hand. `Board` builds a 7 by 5 grid with no matching
 * neighbours except the yellow cells it is given. `AutoPick` runs the auto-battle coroutine on a
 * separate active object and waits for its callback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PuzzleRulesTests : TestWorld
    {
        const BlockType R = BlockType.COLOR_RED, Y = BlockType.COLOR_YELLOW;
        /// <summary>
        /// Shared parent for test objects; the constructor deactivates it, so components added to
        /// it or its children don't get their Unity lifecycle calls.
        /// </summary>
        readonly GameObject off = new GameObject("off");

        public PuzzleRulesTests() { off.SetActive(false); }

        /// <summary>
        /// Makes a block with a `UISprite` on its own GameObject, sets its type by integer cast and
        /// places it at (x, y); with a parent of `off`, it stays inactive.
        /// </summary>
        static Block NewBlock(BlockType type, int x = 0, int y = 0, GameObject parent = null)
        {
            GameObject go = new GameObject(type.ToString());
            if (parent != null) go.transform.parent = parent.transform;
            go.AddComponent<UISprite>();
            Block b = go.AddComponent<Block>();
            b._type = (int)type;
            b.SetPosition(x, y);
            return b;
        }

        // Red, blue and green so that no two neighbours match; the cells given are yellow.
        Block[,] Board(params (int, int)[] yellow)
        {
            Block[,] board = new Block[7, 5];
            for (int x = 0; x < 7; x++)
                for (int y = 0; y < 5; y++)
                    board[x, y] = NewBlock(yellow.Contains((x, y)) ? Y : (BlockType)(1 + (x + y + x / 2) % 3), x, y, off);
            return board;
        }

        [Fact]
        public void SpecialBlocksAreKnownByKindAndLevel()
        {
            Block line = NewBlock(BlockType.MATCHED_1LINE, 0, 0, off), thunder = NewBlock(BlockType.MATCHED_THUNDER2, 0, 0, off);
            Block heal = NewBlock(BlockType.MATCHED_HEAL3, 0, 0, off), red = NewBlock(R, 0, 0, off), ice = NewBlock(BlockType.ICE_BLOCK, 0, 0, off);
            Assert.True(line.isLine() && !line.isBomb() && line.isSpecialBlock());
            Assert.True(thunder.isThunder() && heal.isHeal() && !heal.isThunder());
            // Levels come out as 1, 2 and 3 for the line, thunder and heal blocks, and 0 for a
            // plain red one.
            Assert.Equal(new[] { 1, 2, 3, 0 }, new[] { line, thunder, heal, red }.Select(b => b.SpecialBlockLevel()));
            Assert.True(red.isBaseBlock() && !red.isSpecialBlock() && !red.isEnemyBlock() && ice.isEnemyBlock());
        }

        [Fact]
        public void BaseDropsAvoidTheColourDroppedMost()
        {
            // `fresh` keeps its default counters and gives the baseline; `balancer` starts as if
            // colour 0 has had all 1000 earlier drops.
            BlockBalancer fresh = off.AddComponent<BlockBalancer>(), balancer = off.AddComponent<BlockBalancer>();
            fresh.rand = new RandomTable("drops");
            balancer.rand = new RandomTable("drops");
            balancer.dropBase = 1000;
            balancer.weights = new[] { 1000, 0, 0, 0 };
            List<int> drops = Enumerable.Range(0, 60).Select(i => balancer.NextBase()).ToList();
            // With colour 0 far ahead in the weights, it may drop at most once in 60 draws.
            Assert.InRange(drops.Count(d => d == 0), 0, 1);
            // With no history, colour 0 must take between 8 and 30 of 60 draws, around the 15 that
            // an even split over four weights gives.
            Assert.InRange(Enumerable.Range(0, 60).Count(i => fresh.NextBase() == 0), 8, 30);
            // Each `NextBase` call adds one to `dropBase`, so 1000 plus 60 calls gives 1060.
            Assert.Equal(1060, balancer.dropBase);
            // Each drop also adds one to its colour's weight, so weight 2 ends equal to the number
            // of 2s drawn.
            Assert.Equal(drops.Count(d => d == 2), balancer.weights[2]);
        }

        [Fact]
        public void SpecialDropsAreLinesBombsOrThundersAvoidingTheOneDroppedMost()
        {
            BlockBalancer balancer = off.AddComponent<BlockBalancer>();
            balancer.rand = new RandomTable("specials");
            balancer.dropBase = 500;
            balancer.special = new[] { 500, 0, 0 };
            List<int> drops = Enumerable.Range(0, 30).Select(i => balancer.NextSpecial()).ToList();
            // Lines, the most-dropped special, never come up in 30 draws, while bombs and thunders
            // both must.
            Assert.DoesNotContain((int)BlockType.MATCHED_1LINE, drops);
            Assert.Contains((int)BlockType.MATCHED_BOMB1, drops);
            Assert.Contains((int)BlockType.MATCHED_THUNDER1, drops);
            // Each `NextSpecial` call adds one to `dropSpecial`.
            Assert.Equal(30, balancer.dropSpecial);
        }

        [Fact]
        public void HealChanceGrowsWithDropsSinceTheLastHealAndFallsWhenOneDrops()
        {
            BlockBalancer balancer = off.AddComponent<BlockBalancer>();
            balancer.rand = new RandomTable("heal");
            balancer.healChance = 1f;
            balancer.healExtraChance = 50f;
            balancer.dropBase = 100;
            // With a chance of 1, the first call must heal. `pcent` then reads 1, and the heal
            // count becomes 1.
            Assert.True(balancer.ShouldHeal());
            Assert.Equal(1f, balancer.pcent, 4);
            Assert.Equal(1, balancer.dropHeal);
            balancer.ShouldHeal();
            // The call after a heal must leave `pcent` at 0.505.
            Assert.Equal(0.505f, balancer.pcent, 4);
        }

        [Fact]
        public void CountsOfEachMoveAddUpOverTheLastMoves()
        {
            BlockCounter counter = BlockCounter.Create("moves", off.transform);
            // Two reds and one bomb go into the current move.
            foreach (BlockType t in new[] { R, R, BlockType.MATCHED_BOMB1 }) counter.Record(NewBlock(t, 0, 0, off));
            // `Next` closes that move; the lone red after it opens a new one.
            counter.Next();
            counter.Record(NewBlock(R, 0, 0, off));
            // `SumLast(1)` covers only the current move, so it sees one red.
            Assert.Equal(1, counter.SumLast(1, c => c.r));
            BlockCounter.CountSet two = counter.SumLast(2);
            // `SumLast(2)` also takes in the earlier move: 1 + 2 reds, the one bomb, and 4 blocks
            // in all.
            Assert.Equal(3, two.r);
            Assert.Equal(1, two.bomb);
            Assert.Equal(4, two.total);
        }

        [Fact]
        public void NeighboursFollowTheOffsetColumns()
        {
            string Of(BlockCoordinate.Grid g) { return g == null ? "-" : g.x + "," + g.y; }
            // Column 2 is even and column 3 is odd, and their neighbours are laid out differently.
            BlockCoordinate.Hex even = BlockCoordinate.GridToHex(BlockCoordinate.Get(2, 1)), odd = BlockCoordinate.GridToHex(BlockCoordinate.Get(3, 1));
            // In an even column, each side neighbour is at the same row and at the row below:
            // (2,1) has left neighbours (1,1) and (1,2).
            Assert.Equal("2,0 2,2 1,1 1,2 3,1 3,2", string.Join(" ", new[] { even.Up(), even.Down(), even.LeftUp(), even.LeftDown(), even.RightUp(), even.RightDown() }.Select(Of)));
            // In an odd column, each side neighbour is at the row above and at the same row: (3,1)
            // has right neighbours (4,0) and (4,1).
            Assert.Equal("2,0 2,1 4,0 4,1", string.Join(" ", new[] { odd.LeftUp(), odd.LeftDown(), odd.RightUp(), odd.RightDown() }.Select(Of)));
            BlockCoordinate.Hex corner = BlockCoordinate.GridToHex(BlockCoordinate.Get(0, 0));
            // Cells off the board come back as null and are printed as "-".
            Assert.Equal("- - 1,0", string.Join(" ", new[] { corner.Up(), corner.LeftUp(), corner.RightUp() }.Select(Of)));
        }

        [Fact]
        public void TouchingBlocksOfOneColourFormAGroup()
        {
            BlockSystem system = off.AddComponent<BlockSystem>();
            // (2,1), (2,2) and (3,1) touch each other. (4,2) is yellow but not next to (3,1),
            // whose right neighbours are (4,0) and (4,1).
            system.blocks = Board((2, 1), (2, 2), (3, 1), (4, 2));
            system.Grouping();
            // Each expected id equals y * 7 + x of the group's first cell in row order: (2,1)
            // gives 9 for all three members.
            Assert.Equal(new[] { 9, 9, 9 }, new[] { system.grouping[2, 1], system.grouping[2, 2], system.grouping[3, 1] });
            // The lone yellow at (4,2) keeps its own 2 * 7 + 4 = 18, and the lone cell at (4,1)
            // keeps its own 7 + 4 = 11.
            Assert.Equal(18, system.grouping[4, 2]);
            Assert.Equal(11, system.grouping[4, 1]);
        }

        [Fact]
        public void SpecialBlocksAreTakenApartFromTheBaseOnes()
        {
            BlockSystem system = off.AddComponent<BlockSystem>();
            system.blocks = Board();
            Block bomb = system.blocks[3, 2] = NewBlock(BlockType.MATCHED_BOMB1, 3, 2, off);
            // 35 is the 7 by 5 board's cell count. The bomb at (3,2) must come back only from
            // `GetSpecial` and never from `GetBasic`.
            Assert.Equal(new[] { bomb }, system.GetSpecial(35, false));
            Assert.DoesNotContain(bomb, system.GetBasic(35, false));
        }

        [Fact]
        public void BoardIsSentAsItsTypesFromTheBottomRow()
        {
            // Bottom row y = 4 is yellow, then a null, then 2, 3, 2, 3, 2 from the `Board`
            // formula.
            Block[,] board = Board((0, 4));
            board[1, 4] = null;
            string sent = CoreGameHelper.JsonToBlocks(CoreGameHelper.BlocksToJson(board), string.Empty);
            // The bottom row comes first with the null cell left out, so its six values are
            // followed by row 3's first cells, 1 and 2.
            Assert.StartsWith("[4,2,3,2,3,2,1,2,", sent);
            // 35 cells minus the null one give 34 comma-separated values.
            Assert.Equal(34, sent.Split(',').Length);
        }

        List<Block> AutoPick(Block[,] board, AutoBattleMachine machine = null)
        {
            // All the core pieces sit on the inactive `off` object; only the machine runs the
            // coroutine, since it lives on an active object of its own.
            CoreGameSystem core = off.AddComponent<CoreGameSystem>();
            core.blocks = off.AddComponent<BlockSystem>();
            core.blocks.appendage = off.AddComponent<BlockAppendage>();
            // A machine passed in is reused, so one test can check that state from an earlier pick
            // doesn't carry over.
            machine = machine ?? new GameObject("auto").AddComponent<AutoBattleMachine>();
            machine.core = core;
            List<Block> picked = null;
            machine.StartCoroutine(machine.CalculateBlockList(board, list => picked = list));
            // The assertion fails unless the callback has set `picked` within the 10-second limit
            // given to `Engine.RunUntil`.
            Assert.True(Engine.RunUntil(() => picked != null, 10f));
            return picked;
        }

        [Fact]
        public void AutoBattlePicksALinkOfOneColourOrNoneWhenNoneIsThere()
        {
            Block[,] board = Board((2, 1), (2, 2), (3, 1));
            List<Block> picked = AutoPick(board);
            Assert.Equal(3, picked.Count);
            Assert.All(picked, b => Assert.Equal((int)Y, b._type));
            // A board with no two touching blocks of one colour must give an empty list, not null.
            Assert.Empty(AutoPick(Board()));
        }

        [Fact]
        public void AutoBattlePicksNoneOnABoardWithoutALinkAfterABoardWithOne()
        {
            AutoBattleMachine machine = new GameObject("auto").AddComponent<AutoBattleMachine>();
            Assert.Equal(3, AutoPick(Board((2, 1), (2, 2), (3, 1)), machine).Count);
            // The machine that found the yellow link before must still report nothing on a board
            // without one.
            Assert.Empty(AutoPick(Board(), machine));
        }

        LockType LockPrefab<LockType>() where LockType : BlockLock
        {
            GameObject go = new GameObject(typeof(LockType).Name);
            LockType lk = go.AddComponent<LockType>();
            lk.widget = go.AddComponent<UIWidget>();
            lk.spine = go.AddComponent<SkeletonAnimation>();
            lk.countdown = NGUITools.AddChild(go).AddComponent<UILabel>();
            return lk;
        }

        BlockAppendage Appendage()
        {
            BlockAppendage appendage = new GameObject("appendage").AddComponent<BlockAppendage>();
            appendage.place = appendage.transform;
            appendage.prefabChain = LockPrefab<LockChain>().gameObject;
            appendage.prefabRock = LockPrefab<LockRock>().gameObject;
            return appendage;
        }

        [Fact]
        public void AChainCountsDownItsHitsThenBreaksAndFreesTheBlock()
        {
            BlockAppendage appendage = Appendage();
            Block block = NewBlock(R);
            // A chain of zero hits must not be created.
            Assert.Null(appendage.LockByChain(block, 0));
            LockChain chain = appendage.LockByChain(block, 2);
            // The countdown text must read the hit count after a bit over a second of engine time.
            Engine.Run(1.1f);
            Assert.Equal("2", chain.countdown.text);
            Assert.True(appendage.HasBlock(block) && chain.AbleTouch());
            // `Hit` returns false while hits remain, and returns true on the hit that breaks the
            // chain.
            Assert.False(chain.Hit());
            Assert.Equal("1", chain.countdown.text);
            Assert.True(chain.Hit());
            Assert.False(appendage.HasBlock(block));
            Engine.Run(1.1f);
            // Unity's overloaded `==` treats a destroyed object as null, so this checks that the
            // broken chain was destroyed.
            Assert.True(chain == null);
        }

        [Fact]
        public void ARockIgnoresHitsAndLastsItsRounds()
        {
            BlockAppendage appendage = Appendage();
            Block block = NewBlock(R);
            LockRock rock = appendage.LockByRock(block, 2);
            // A rock can't be hit or touched; only rounds wear it down.
            Assert.False(rock.Hit() || rock.AbleTouch());
            appendage.NextRound();
            // A rock of 2 still holds its block after one round and frees it after the second.
            Assert.True(appendage.HasBlock(block));
            appendage.NextRound();
            Assert.False(appendage.HasBlock(block));
        }

        [Fact]
        public void DrawsRepeatForTheSameSeedAndEachKeyDrawsOnItsOwn()
        {
            RandomTable a = new RandomTable("com.game.app4242"), b = new RandomTable("com.game.app4242"), c = new RandomTable("com.game.app4243");
            int[] attacks = Enumerable.Range(0, 5).Select(i => a.Next(RandomTable.RT_KEY_ATTACK)).ToArray();
            // `a` draws the hit key after five attacks, while `b` draws it first; equal results
            // show that each key keeps its own place.
            Assert.Equal(b.Next(RandomTable.RT_KEY_HIT), a.Next(RandomTable.RT_KEY_HIT));
            Assert.Equal(attacks, Enumerable.Range(0, 5).Select(i => b.Next(RandomTable.RT_KEY_ATTACK)));
            Assert.NotEqual(attacks, Enumerable.Range(0, 5).Select(i => c.Next(RandomTable.RT_KEY_ATTACK)));
            // The range draw must lie in 3 to 6, so the upper bound 7 is left out.
            Assert.InRange(a.Next(3, 7, "x"), 3, 6);
        }

        [Fact]
        public void DrawsWrapAroundBeforeTheTableEnds()
        {
            RandomTable table = new RandomTable("abcd");
            int[] draws = Enumerable.Range(0, 9).Select(i => table.Next()).ToArray();
            // For this seed, the test expects the draw sequence to repeat every three draws.
            Assert.Equal(draws.Take(3).Concat(draws.Take(3)).Concat(draws.Take(3)), draws);
        }

        [Fact]
        public void SpecialBlockDrawsComeFromTheirLevelsListInTheSeedsOrder()
        {
            CoreGameDrawHelper one = new CoreGameDrawHelper(new RandomTable("pvp-7")), two = new CoreGameDrawHelper(new RandomTable("pvp-7"));
            BlockType[] lv1 = Enumerable.Range(0, 10).Select(i => one.DrawLv1SpecialBlock()).ToArray();
            Assert.All(lv1, t => Assert.Contains(t, Block.Lv1SpecialBlocks));
            // A helper with the same seed must give the same level-1 sequence.
            Assert.Equal(lv1, Enumerable.Range(0, 10).Select(i => two.DrawLv1SpecialBlock()));
            Assert.Contains(one.DrawLv2SpecialBlock(), Block.Lv2SpecialBlocks);
            // Drawing from an empty list gives `NONE`.
            Assert.Equal(BlockType.NONE, one.DrawSpecialBlock(new RandomTable("x"), new BlockType[0]));
        }
    }
}
