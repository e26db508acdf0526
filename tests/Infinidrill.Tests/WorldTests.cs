/*
 * Tests the generated world in several ways. Some drive the running game with StartNewGame and
 * Steps: collisions, saving, flying far, digging, pickups, grenades and water. Others build a
 * separate Generator with NewWorld and call its methods directly, checking chunk saving, neighbour
 * lookup, items, explosions and water flow. The rest test classes without a game: the weighted ore
 * pick, the quad tree and an explosion particle system. Helpers turn block columns and rows into
 * tree lookups, fill regions with solid dirt and drop the drill, so each test starts from known
 * land. The tests that write chunk or map files end by deleting them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Infinidrill.Menu;
using Xunit;

namespace Infinidrill.Tests
{
    /// <summary>
    /// The world and its effects (issues 4 and 5): each job through the running game, then the
    /// rules they rest on. Blocks are named by world column and row (row 0 is the grass).
    /// </summary>
    [Collection("Game")]
    public class WorldTests
    {
        /// <summary>
        /// World pixels per block as these tests count them: block (x, y) starts at (x*L, y*L).
        /// </summary>
        const int L = 192;
        readonly GameFixture game;

        public WorldTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Takes the generator as an argument, so a test can look up blocks in a world it built
        /// itself as well as in the game's.
        /// </summary>
        static Land Block(Generator world, int x, int y)
        {
            return world.LandTree.GetObjects(new Rectangle(x * L + L / 2, y * L + L / 2, 1, 1)).Single();
        }

        /// <summary>
        /// Makes the blocks from column x0, row y0 to x1, y1 solid dirt without water.
        /// </summary>
        void Solid(Generator world, int x0, int y0, int x1, int y1)
        {
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                {
                    Land land = Block(world, x, y);
                    land.SetType(Lands.Dirt, game.Ssm.GetRectangle("Dirt"));
                    land.Collidable = true;
                    land.Liquid = 0;
                }
        }

        /// <summary>
        /// A world of its own around the origin, as the game builds one.
        /// </summary>
        Generator NewWorld()
        {
            // Built like the game's world but independent of it. The empty array is passed where
            // the game passes its own values, as the loading test checks.
            var world = new Generator(game.Ssm, game.Game.Content, game.Game.Camera,
                game.Game.GraphicsDevice, game.Game.SpriteBatch, new string[0]);
            // A 20-pixel square around the origin. The tests below then find blocks from column
            // -64 to 64 and from row -1 to 66, and nothing left of column -64.
            world.CalculateCurrent(new Rectangle(-10, -10, 20, 20));
            return world;
        }

        /// <summary>
        /// A new game with the drill dropped on the ground, standing on block column 20.
        /// </summary>
        Vehicle NewGameOnGround()
        {
            game.StartNewGame();
            // One block above the ground at column 20. Ninety frames let the drill land and stop.
            Drop(game.Drill, new Vector2(20 * L + L / 2, -L), 0);
            game.Steps(90);
            return game.Drill;
        }

        /// <summary>
        /// Puts the drill at position, falling at speed.
        /// </summary>
        static void Drop(Vehicle drill, Vector2 position, float speed)
        {
            drill.Position = position;
            // Clearing Grounded makes the game move the drill again on the next step.
            drill.Grounded = false;
            drill.Velocity = new Vector2(0, speed);
        }

        [Fact]
        public void NewGameFillsTheBarAndStartsOnTheBaseAboveTheGround()
        {
            game.Run(() =>
            {
                var loading = game.Field<MenuLoading>("menuLoading");
                // Reset so the callback below can catch the bar at exactly 50 percent.
                loading.Percent = 0;
                bool barSeen = false;
                game.StartNewGame(() =>
                {
                    // The bar (200, 285, 400, 30 on 800x600) is filled from x 202 in proportion.
                    if (loading.Percent == 50 && game.State == GameState.Loading)
                    {
                        // At 50 percent the fill reaches about the bar's middle, so x 300 is
                        // filled and x 500 is still black.
                        Assert.Equal(new Color(243, 168, 59), game.Pixel(300, 300));
                        Assert.Equal(Color.Black, game.Pixel(500, 300));
                        barSeen = true;
                    }
                });
                Assert.True(barSeen);
                Assert.Empty(game.Field<string[]>("values")); // an array, not null: a new world
                game.Steps(60);
                Vehicle drill = game.Drill;
                Assert.Equal(100, loading.Percent);
                // The drill starts on a brick base at row -16 in its own column.
                Land floor = Block(game.Generator, (int)drill.Position.X / L, -16);
                Assert.Equal(Lands.Brick, floor.Type);
                Assert.Equal(floor.Rectangle.Top, drill.Rectangle.Bottom, 2.0);
                Assert.Equal(Lands.Grass, Block(game.Generator, 20, 0).Type);

                // Dropped from the height of the base in column 20, the drill must end standing on
                // the grass, with its bottom at y 0.
                Drop(drill, new Vector2(20 * L + L / 2, -16 * L), 0);
                game.Steps(240);
                Assert.Equal(0, drill.Rectangle.Bottom, 2.0);
            });
        }

        [Fact]
        public void BlocksStopAFastDrillAndAnEmptiedOneLetsItThrough()
        {
            game.Run(() =>
            {
                game.StartNewGame();
                Vehicle drill = game.Drill;
                // Falling at 3000 per second from five blocks up. It must stop on the grass top,
                // overlapping no solid land.
                Drop(drill, new Vector2(20 * L + L / 2, -5 * L), 3000);
                game.Steps(60);
                Assert.Equal(0, drill.Rectangle.Bottom, 2.0);
                Assert.DoesNotContain(game.Generator.LandTree.GetObjects(drill.Rectangle), land => land.Collidable);

                Solid(game.Generator, 20, 1, 20, 1);
                Land below = Block(game.Generator, 20, 0);
                // Removes the block under the drill with both flags false. The drill must then
                // fall one block and rest on (20, 1), made solid just above.
                game.Generator.DeleteBlock(below.Chunk, below, false, false);
                game.Steps(60);
                // The same Land object stays in the tree after deletion, and its chunk is marked
                // as changed.
                Assert.Same(below, Block(game.Generator, 20, 0));
                Assert.True(below.Chunk.HasChanges);
                Assert.Equal(L, drill.Rectangle.Bottom, 2.0);
            });
        }

        [Fact]
        public void F5SavesAndResumeBringsBackTheDugWorld()
        {
            game.Run(() =>
            {
                game.StartNewGame();
                Solid(game.Generator, 25, 3, 26, 3);
                // Block (25, 3) is dug next to a solid (26, 3). Both lie in chunk 0, 0, whose file
                // the save must write.
                Land dug = Block(game.Generator, 25, 3);
                game.Generator.DeleteBlock(dug.Chunk, dug, false, false);

                Input.SetKeys(Keys.F5);
                game.Step();
                Input.Release();
                Assert.True(File.Exists(Helper.LEVELS_DIR + Helper.MapFile));
                Assert.True(File.Exists(Helper.LEVELS_DIR + "chunk_0_0"));

                // Sets the first-load flag and calls the main menu's resume handler, as the menu
                // would, so the world is read back from the files.
                game.SetField("firstLoad", true);
                game.Call("menuMain_ResumeGame");
                // Loading runs across frames, so the loop steps up to 200 times until the game is
                // playing again.
                for (int i = 0; i < 200 && game.State != GameState.GamePlaying; i++)
                    game.Step();
                Assert.Equal(GameState.GamePlaying, game.State);
                Assert.False(Block(game.Generator, 25, 3).Collidable);
                Assert.True(Block(game.Generator, 26, 3).Collidable);
                Generator.DeleteAllFiles();
            });
        }

        [Fact]
        public void FlyingFarKeepsTheViewFilledAndComingBackFindsTheDigs()
        {
            game.Run(() =>
            {
                game.StartNewGame();
                Solid(game.Generator, 30, 2, 30, 2);
                Land dug = Block(game.Generator, 30, 2);
                game.Generator.DeleteBlock(dug.Chunk, dug, false, false);
                Vector2 home = game.Drill.Position;

                // Over the edge between chunk columns 3 and 4, far from the start.
                game.Drill.Position = new Vector2(4 * Helper.CHUNKSIZE_PIXELS + 50, 1000);
                game.Step();
                Rectangle view = game.Game.Camera.WorldSize;
                // The number of block columns the view overlaps. For a view from x 0 to 800:
                // floor(799/192) - floor(0/192) + 1 = 5. Rows are counted the same way.
                int columns = (int)Math.Floor((view.Right - 1) / (double)L) - (int)Math.Floor(view.Left / (double)L) + 1;
                int rows = (int)Math.Floor((view.Bottom - 1) / (double)L) - (int)Math.Floor(view.Top / (double)L) + 1;
                // One block per overlapped cell, with no gaps or duplicates at the chunk edge.
                Assert.Equal(columns * rows, game.Generator.LandTree.GetObjects(view).Count);

                game.Drill.Position = home;
                game.Step();
                // Back home, the block dug before the flight is still open.
                Assert.False(Block(game.Generator, 30, 2).Collidable);
            });
        }

        [Fact]
        public void DrillingThrowsBlockParticlesAndTheDugBlockBursts()
        {
            game.Run(() =>
            {
                NewGameOnGround();
                Land below = Block(game.Generator, 20, 0);
                bool thrown = false;
                Input.SetKeys(Keys.Down);
                // Holds Down for up to 600 frames, stopping once the grass block under the drill
                // is gone.
                for (int i = 0; i < 600 && below.Collidable; i++)
                {
                    game.Step();
                    BlockParticleSystem particles;
                    if (game.Generator.blockParticles.TryGetValue(Lands.Grass, out particles) && particles.ActiveParticles > 0)
                    {
                        // Debris slows to rest: its acceleration points against its velocity.
                        var debris = ((Particle[])typeof(ParticleSystem).GetField("particles", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(particles)).First(p => p.Active);
                        Assert.True(Vector2.Dot(debris.Acceleration, debris.Velocity) < 0);
                        thrown = true;
                    }
                }
                Input.Release();
                Assert.True(thrown);
                Assert.False(below.Collidable);
                // Removing the block starts the Grass burst.
                Assert.True(game.Generator.blockExplosions[Lands.Grass].ActiveParticles > 0);
            });
        }

        [Fact]
        public void DugOreDropsAnItemTheDrillTakesIntoCargo()
        {
            game.Run(() =>
            {
                Vehicle drill = NewGameOnGround();
                Land below = Block(game.Generator, 20, 0);
                below.SetType(Lands.Coal, game.Ssm.GetRectangle("Coal"));
                // Both flags true on an ore block: exactly one item drops, and the drill standing
                // above collects it within 120 frames.
                game.Generator.DeleteBlock(below.Chunk, below, true, true);
                Assert.Single(game.Generator.items);

                game.Steps(120);
                Assert.Empty(game.Generator.items);
                Assert.Contains(drill.hud.Cargo.cargoItems, item => item.Type == Lands.Coal);
            });
        }

        [Fact]
        public void GrenadeBlowsUpTheBlocksAroundItWithFireSmokeAndShake()
        {
            game.Run(() =>
            {
                Vehicle drill = NewGameOnGround();
                // A 5x5 solid area from columns 24 to 28 and rows 1 to 5, with Coal at the centre
                // cell (26, 3).
                Solid(game.Generator, 24, 1, 28, 5);
                Block(game.Generator, 26, 3).SetType(Lands.Coal, game.Ssm.GetRectangle("Coal"));
                var grenades = (List<Grenade>)typeof(Vehicle).GetField("Grenades", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(drill);
                // Placed in the drill's private grenade list with zero velocity and a timer of
                // 0.05. That is three frames at 1/60 s, so six steps are enough.
                grenades.Add(new Grenade(new Vector2(26 * L + L / 2, 3 * L + L / 2), Vector2.Zero, game.Ssm, 0.05f));

                game.Steps(6);
                Assert.Empty(grenades);
                Assert.False(Block(game.Generator, 26, 3).Collidable);
                // The destroyed Coal block dropped an item.
                Assert.NotEmpty(game.Generator.items);
                Assert.True(game.Generator.explosion.ActiveParticles > 0);
                Assert.True(game.Generator.smoke.ActiveParticles > 0);
                Camera2D camera = game.Game.Camera;
                Matrix transform = camera.GetTransformation();
                // The camera's translation with no shake would be half the viewport minus position
                // times zoom. Any remainder in M41 or M42 is the shake offset.
                float shakeX = transform.M41 - (camera.ViewportWidth / 2f - camera.Pos.X * camera.Zoom);
                float shakeY = transform.M42 - (camera.ViewportHeight / 2f - camera.Pos.Y * camera.Zoom);
                Assert.True(Math.Abs(shakeX) + Math.Abs(shakeY) > 0.01f);
            });
        }

        [Fact]
        public void WaterFlowsIntoTheDugSpaceSettlesAndSlowsTheDrill()
        {
            game.Run(() =>
            {
                game.StartNewGame();
                Generator world = game.Generator;
                Solid(world, 24, 1, 28, 8);
                // Fills row 4, columns 25 to 27, with full water. Then the block under the middle
                // one, (26, 5), is dug.
                for (int x = 25; x <= 27; x++)
                {
                    Block(world, x, 4).Collidable = false;
                    Block(world, x, 4).Liquid = 1;
                }
                Land dug = Block(world, 26, 5);
                world.DeleteBlock(dug.Chunk, dug, true, true);
                game.Steps(300);
                Assert.True(dug.Liquid > 0.9f);
                // After 300 frames the dug block is nearly full and every block in the water list
                // has settled.
                Assert.All(world.water, land => Assert.True(land.Settled));

                // A shaft from the grass down to the water, and the drill dropped into it fast.
                for (int y = 0; y <= 3; y++)
                {
                    Land shaft = Block(world, 26, y);
                    world.DeleteBlock(shaft.Chunk, shaft, false, false);
                }
                Vehicle drill = game.Drill;
                // Dropped at 1500 per second from two blocks above the grass, down the shaft at
                // column 26.
                Drop(drill, new Vector2(26 * L + L / 2, -2 * L), 1500);
                for (int i = 0; i < 120 && !drill.InWater; i++)
                    game.Step();
                game.Step();
                Assert.True(drill.InWater);
                // After one step in water, the fall may not exceed 320 plus one frame of 1400 per
                // second, plus 1 of slack: 320 + 23.3 + 1 = 344.3.
                Assert.True(drill.Velocity.Y <= 320 + 1400 / 60f + 1);
            });
        }

        [Fact]
        public void WeightedPickFollowsTheDepthLevel()
        {
            // Runs without the game. FillSettings loads the weights that WeightsAt reads.
            Generator.FillSettings();
            var top = Generator.WeightsAt(0).ToDictionary(w => w.Key, w => w.Value);
            Assert.Equal(new[] { Lands.Dirt, Lands.Coal, Lands.Stone }, top.Keys.OrderBy(k => k));
            var deeper = Generator.WeightsAt(3).ToDictionary(w => w.Key, w => w.Value);
            Assert.Equal(40, deeper[Lands.Dirt]);
            Assert.Equal(20, deeper[Lands.Gold]);
            Assert.Equal(20, deeper[Lands.Bronze]); // 10 + 10 * 2, capped at 20

            var random = new Random(1);
            var weights = Generator.WeightsAt(0);
            // The seed makes the draw the same on every run. Coal must come up about a third of
            // the time: 9000 to 11000 of 30000.
            int coal = Enumerable.Range(0, 30000).Count(i => Generator.Pick(weights, random) == Lands.Coal);
            Assert.InRange(coal, 9000, 11000);
        }

        [Fact]
        public void ChangedChunkSurvivesSaveAndLoad()
        {
            game.Run(() =>
            {
                Generator world = NewWorld();
                Solid(world, 4, 4, 7, 6);
                Land dug = Block(world, 5, 5);
                // Block (5, 5) is dug and given half a block of water, and (6, 5) is set to Gold.
                // The world is saved, and a second world loaded over the same files must show both
                // changes.
                world.DeleteBlock(dug.Chunk, dug, false, false);
                dug.Liquid = 0.5f;
                Block(world, 6, 5).SetType(Lands.Gold, game.Ssm.GetRectangle("Gold"));
                world.SaveAllChunks();

                Generator again = NewWorld();
                Assert.False(Block(again, 5, 5).Collidable);
                Assert.Equal(0.5f, Block(again, 5, 5).Liquid);
                Assert.Equal(Lands.Gold, Block(again, 6, 5).Type);
                Assert.True(Block(again, 6, 5).Collidable);
                Generator.DeleteAllFiles();
            });
        }

        [Fact]
        public void NeighboursCrossChunkEdgesAndEndAtTheLoadedOnes()
        {
            game.Run(() =>
            {
                Generator world = NewWorld();
                // Columns 63 and 64, rows 63 and 64, and rows 0 and -1 each lie in different
                // chunks, so these lookups cross chunk edges.
                Assert.Same(Block(world, 64, 3), world.GetRight(Block(world, 63, 3)));
                Assert.Same(Block(world, 10, 64), world.GetBottom(Block(world, 10, 63)));
                Assert.Same(Block(world, -1, -1), world.GetTop(Block(world, -1, 0)));
                // The chunk left of column -64 is not loaded, so the neighbour is null.
                Assert.Null(world.GetLeft(Block(world, -64, 5)));
            });
        }

        /// <summary>
        /// The smallest type the quad tree accepts, with a rectangle that the test moves by hand.
        /// </summary>
        class Box : IQuadStorable
        {
            public Rectangle Rect { get; set; }
            public bool HasMoved { get { return false; } }
        }

        [Fact]
        public void QuadTreeFindsObjectsAfterInsertMoveAndDelete()
        {
            var tree = new QuadTree<Box>(0, 0, 4096, 4096);
            var a = new Box { Rect = new Rectangle(10, 10, 20, 20) };
            var b = new Box { Rect = new Rectangle(3000, 3000, 20, 20) };
            // Spans 2040 to 2060, across the tree's centre at 2048, so no single quadrant can hold
            // it.
            var middle = new Box { Rect = new Rectangle(2040, 2040, 20, 20) };
            tree.Add(a);
            tree.Add(b);
            tree.Add(middle);
            Assert.Equal(new[] { a }, tree.GetObjects(new Rectangle(0, 0, 100, 100)));
            Assert.Equal(new[] { middle }, tree.GetObjects(new Rectangle(2050, 2050, 1, 1)));

            a.Rect = new Rectangle(3000, 100, 20, 20);
            tree.Move(a);
            Assert.Empty(tree.GetObjects(new Rectangle(0, 0, 100, 100)));
            Assert.Equal(new[] { a }, tree.GetObjects(new Rectangle(2990, 90, 50, 50)));
            // After a moves out, the top-left quadrant is empty and removed.
            Assert.Null(tree.TopLeftChild);

            tree.Remove(b);
            Assert.Empty(tree.GetObjects(new Rectangle(2990, 2990, 50, 50)));
            Assert.Null(tree.BottomRightChild);
            // a and middle remain.
            Assert.Equal(2, tree.GetObjects(tree.QuadRect).Count);
        }

        [Fact]
        public void BurstStartsBetweenMinAndMaxParticlesAndRetiresThem()
        {
            // Every burst starts 30 to 35 particles. They are all still alive after 0.45 s and all
            // gone by 1.05 s.
            var fire = new ExplosionParticleSystem(2, null);
            fire.AddParticles(Vector2.Zero);
            Assert.InRange(fire.ActiveParticles, 30, 35);
            fire.Update(0.45f);
            Assert.InRange(fire.ActiveParticles, 30, 35);
            fire.Update(0.6f);
            Assert.Equal(0, fire.ActiveParticles);
        }

        [Fact]
        public void ItemComesToRestOnASolidBlockAndExpires()
        {
            game.Run(() =>
            {
                Generator world = NewWorld();
                Solid(world, 3, 2, 3, 5);
                Land ore = Block(world, 3, 2);
                ore.SetType(Lands.Coal, game.Ssm.GetRectangle("Coal"));
                // Item dropping on, no other effect. The ore block at (3, 2) falls onto (3, 3),
                // whose top is 3*L.
                world.DeleteBlock(ore.Chunk, ore, true, false);
                PickUpItem item = world.items.Single();

                var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
                // Each update is one 1/60 s frame, for up to ten seconds, until the item rests.
                for (int i = 0; i < 600 && !item.atRest; i++)
                    world.Update(frame);
                Assert.True(item.atRest);
                Assert.Equal(3 * L, item.Rectangle.Bottom, 2.0);

                // A single 500-second update outlasts the item, which is then removed.
                world.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(500)));
                Assert.Empty(world.items);
            });
        }

        [Fact]
        public void ExplodeDeletesTheBlocksWithinTwoBlocksOnly()
        {
            game.Run(() =>
            {
                Generator world = NewWorld();
                Solid(world, 10, 5, 20, 15);
                // Centred on block (15, 10). Blocks within a squared distance of 4 are removed.
                // For example, (17, 10) has squared distance 4 and goes, while (17, 11) has 5 and
                // stays.
                world.Explode(new Vector2(15 * L + L / 2, 10 * L + L / 2), null);
                for (int x = 10; x <= 20; x++)
                    for (int y = 5; y <= 15; y++)
                        Assert.Equal((x - 15) * (x - 15) + (y - 10) * (y - 10) > 4, Block(world, x, y).Collidable);
            });
        }

        [Fact]
        public void WaterMovesFromAFullBlockIntoTheEmptiedOneBelowAcrossAChunkEdge()
        {
            game.Run(() =>
            {
                // Row 63 is the bottom of chunk row 0, row 64 the top of chunk row 1.
                Generator world = NewWorld();
                Solid(world, 10, 62, 12, 66);
                Land full = Block(world, 11, 63);
                full.Collidable = false;
                full.Liquid = 1;
                // Saved with (11, 63) full and (11, 64) still solid. The later reload must show
                // the water after it moved.
                world.SaveAllChunks();
                Land below = Block(world, 11, 64);
                world.DeleteBlock(below.Chunk, below, false, false);

                // One simulation pass moves the whole block of water down across the chunk edge.
                world.SimulateAllWater();
                Assert.Equal(1f, below.Liquid, 3);
                Assert.Equal(0f, full.Liquid, 3);

                // Both chunks leave and come back: the water is neither lost nor doubled.
                int far = 10 * Helper.CHUNKSIZE_PIXELS;
                // Moving the loaded area far away and back unloads both chunks and loads them
                // again.
                world.CalculateCurrent(new Rectangle(far, far, 20, 20));
                world.CalculateCurrent(new Rectangle(-10, -10, 20, 20));
                Assert.Equal(0f, Block(world, 11, 63).Liquid, 3);
                Assert.Equal(1f, Block(world, 11, 64).Liquid, 3);

                // Settling keeps the tree it is given: the block it fills joins, the emptied one leaves.
                Land under = Block(world, 11, 65);
                under.Collidable = false;
                // Covers chunk column 0 and chunk rows 0 and 1, so it contains rows 64 and 65.
                var settling = new QuadTree<Land>(new Rectangle(0, 0, Helper.CHUNKSIZE_PIXELS, 2 * Helper.CHUNKSIZE_PIXELS));
                settling.Add(Block(world, 11, 64));
                // Settle takes the tree by ref. Afterwards, enumerating it must give only (11,
                // 65), the block the water flowed into.
                new Liquid(world).Settle(ref settling);
                Assert.Equal(new[] { under }, settling);
                Generator.DeleteAllFiles();
            });
        }
    }
}
