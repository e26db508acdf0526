/*
 * Drives the game's drill through a shared running game. Each test builds a scene, either a fresh
 * game or a walled pocket of dirt from Arena. It then feeds keys or the mouse through Input,
 * advances frames with Steps, and checks the vehicle, the land blocks and pixels of the drawn
 * frame. The helpers convert between block cells, world positions and screen points through the
 * camera transform, and read non-public fields by reflection. Every class in the "Game" collection
 * shares one fixture, so several tests put back the map, the cargo, the input or the game state
 * they changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Infinidrill.Menu;
using Xunit;

namespace Infinidrill.Tests
{
    /// <summary>
    /// The drill's parts, grenades and HUD bars, driven through the game's own Vehicle.
    /// </summary>
    [Collection("Game")]
    public class PartsTests
    {
        /// <summary>
        /// The fixture of the "Game" collection. xUnit gives the same instance to every test class
        /// in that collection and runs them one after another, so anything a test leaves behind is
        /// seen by the next.
        /// </summary>
        readonly GameFixture game;
        /// <summary>
        /// World pixels per land block. Block and Arena treat cell (x, y) as the square starting at
        /// (x*S, y*S) and look it up at its centre.
        /// </summary>
        static readonly int S = Helper.LAND_SIZE;

        public PartsTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Read through the fixture on each use rather than stored, so it follows whichever drill
        /// the current game holds.
        /// </summary>
        Vehicle Drill { get { return game.Drill; } }

        /// <summary>
        /// The pointer at a screen point with the buttons given, seen by SDL before the next step.
        /// </summary>
        void Mouse(Point at, bool left, bool right = false)
        {
            Input.SetMouse(game.Game.Window, at.X, at.Y, left, right);
        }

        /// <summary>
        /// Keeps only the drill heads of one kind, for example every DrillBottom head. It returns a
        /// new list so callers can index it or concatenate two kinds.
        /// </summary>
        List<DrillPart> Heads(Parts type) { return Drill.AllParts.OfType<DrillPart>().Where(d => d.Type == type).ToList(); }

        /// <summary>
        /// Looks the field up on the runtime type only. A private field declared on a base class is
        /// not found this way, and GetValue then throws on the null FieldInfo, as it also does for
        /// a misspelt name.
        /// </summary>
        static T Private<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        Land Block(int x, int y)
        {
            // Queries the land tree with a 1x1 rectangle at the cell's centre. Single throws
            // unless exactly one block overlaps it, so an unloaded cell or overlapping blocks fail
            // the test at once.
            return game.Generator.LandTree.GetObjects(new Rectangle(x * S + S / 2, y * S + S / 2, 1, 1)).Single();
        }

        /// <summary>
        /// Samples the sprite sheet at the centre pixel of the named sprite, giving a colour that a
        /// drawn pixel can be compared with.
        /// </summary>
        Color Sprite(string name)
        {
            var color = new Color[1];
            Rectangle r = game.Ssm.GetRectangle(name);
            game.Ssm.GetSpriteSheet().GetData(0, new Rectangle(r.Center.X, r.Center.Y, 1, 1), color, 0, 1);
            return color[0];
        }

        Point Screen(Vector2 world)
        {
            // Uses the same transformation the camera draws with. The cast to int truncates toward
            // zero, so a point at 12.9 becomes 12.
            Vector2 at = Vector2.Transform(world, game.Game.Camera.GetTransformation());
            return new Point((int)at.X, (int)at.Y);
        }

        /// <summary>
        /// A new game with the default 3x3 drill, put still at block (10, 10) plus dx underground,
        /// where blocks 8..13 square are solid Dirt except the cells given.
        /// </summary>
        void Arena(float dx, params Point[] empty)
        {
            game.StartNewGame();
            // Put back before each arena, because other tests install modules and change the
            // layout.
            Drill.ChangeMap(new int[,] { { 3, 20, 4 }, { 3, 20, 4 }, { 0, 2, 0 } });
            Vector2 centre = new Vector2(10 * S + S / 2, 10 * S + S / 2);
            // Refresh is given the camera's visible world rectangle, so the camera is moved first.
            // That way the blocks the loops below look up belong to the arena.
            game.Game.Camera.Pos = centre;
            game.Generator.Refresh(game.Game.Camera.WorldSize);
            for (int x = 8; x <= 13; x++)
            {
                for (int y = 8; y <= 13; y++)
                {
                    Land land = Block(x, y);
                    land.SetType(Lands.Dirt, game.Ssm.GetRectangle(Lands.Dirt.ToString()));
                    // Liquid is cleared so no water flows in and changes collisions or cutting
                    // during the test.
                    land.Liquid = 0;
                    // For example, Arena(40, new Point(10, 10), new Point(11, 10)) leaves a
                    // two-block pocket in a 6x6 square of solid dirt.
                    land.Collidable = !empty.Contains(new Point(x, y));
                }
            }
            // dx moves the drill sideways only. With dx = 40 its centre is 40 pixels right of the
            // centre of block 10.
            Drill.Position = centre + new Vector2(dx, 0);
            Drill.Velocity = Vector2.Zero;
            // The drill's rectangle comes from its heads, which follow it only when updated.
            foreach (Part part in Drill.AllParts)
                part.UpdatePosition();
        }

        [Fact]
        public void ThrustersFlyTheDrillAndAHardLandingShowsOnTheHullBar()
        {
            game.Run(() =>
            {
                game.StartNewGame();
                Drill.ChangeMap(new int[,] { { 3, 20, 4 }, { 3, 20, 4 }, { 0, 2, 0 } });
                // Sixty frames let the new drill settle on the ground before its start position is
                // recorded.
                game.Steps(60);
                Assert.True(Drill.Grounded);
                Vector2 start = Drill.Position;

                // Up with A must move the drill up and to the left. The checks below expect both
                // the bottom and the right heads to show flames with live particles.
                Input.SetKeys(Keys.Up, Keys.A);
                game.Steps(10);
                Assert.True(Drill.Position.Y < start.Y && Drill.Position.X < start.X);
                Assert.All(Heads(Parts.DrillBottom).Concat(Heads(Parts.DrillRight)), d =>
                    Assert.True(d.DrawFlame && Private<RocketParticleSystem>(d, "flames").ActiveParticles > 0));
                // Reads the Volume variable the drill sets on its private rocket cue while it is
                // thrusting.
                Assert.Equal(96f, Private<Cue>(Drill, "rocketCue").GetVariable("Volume"));

                Input.Release();
                // After release, 150 frames must be enough to fall back, land and stop completely.
                game.Steps(150);
                Assert.True(Drill.Grounded);
                Assert.Equal(Vector2.Zero, Drill.Velocity);

                // Lifts the drill 300 pixels and throws it down at 2500 per second, so it lands
                // hard within 20 frames.
                Drill.Position -= new Vector2(0, 300);
                Drill.Velocity = new Vector2(0, 2500);
                Drill.Grounded = false;
                game.Steps(20);
                int hull = Drill.hud.Power.PowerLevel;
                // A level from 1 to 99 means the hull took damage but the drill was not destroyed.
                Assert.InRange(hull, 1, 99);
                // The hull bar's fill is read on row 77 from x 76. For a hull of 60, x 137 lies
                // past the fill and must be black, while x 76 must be filled.
                Assert.Equal(Color.Black, game.Pixel(75 + hull + 2, 77));
                Assert.NotEqual(Color.Black, game.Pixel(76, 77));
                // Over three seconds have passed, so the fuel has had at least one drain.
                Assert.True(Drill.hud.Fuel.FuelLevel < 100);
                // The fuel bar uses the same rule on row 102. At a fuel level of 97, x 173 must be
                // black.
                Assert.Equal(Color.Black, game.Pixel(75 + Drill.hud.Fuel.FuelLevel + 1, 102));
            });
        }

        [Fact]
        public void GroundedHeadsCutTheBlocksTheyPressAndTheDrillFollowsDown()
        {
            game.Run(() =>
            {
                // The drill starts 40 pixels right of block 10's centre, inside a two-block
                // pocket, so its heads press on the pocket's floor and walls.
                Arena(40, new Point(10, 10), new Point(11, 10));
                game.Steps(30);
                // Thirty frames pressing on land are enough for every head to finish changing into
                // drill mode.
                Assert.All(Drill.AllParts.OfType<DrillPart>(), d => Assert.True(d.DrillMode));

                Input.SetKeys(Keys.Down);
                game.Steps(130);
                Assert.False(Block(10, 11).Collidable);
                // Once the floor block is cut, the descent must put the drill exactly on the
                // centre of column 10, removing the 40-pixel offset.
                Assert.Equal((float)(10 * S + S / 2), Drill.Position.X);
                Assert.True(Drill.Position.Y > 11 * S);

                // Two heads on each side cut together.
                Input.SetKeys(Keys.Left);
                game.Steps(15);
                // Power starts at 400 for a fresh block. A value from 1 to 399 means cutting
                // started but the block was not removed yet.
                Assert.InRange(Block(9, 11).Power, 1, 399);
                Input.SetKeys(Keys.Right);
                game.Steps(30);
                Assert.InRange(Block(11, 11).Power, 1, 399);
                Input.Release();
            });
        }

        [Fact]
        public void LeftClickRemovesABlockAndOnTheDrillOpensTheSellScreenOncePerPress()
        {
            game.Run(() =>
            {
                Arena(0, new Point(10, 10));
                game.Steps(10);
                // Aims at the screen point of the centre of wall block (9, 10), next to the
                // pocket.
                Point wall = Screen(Block(9, 10).Position + new Vector2(S / 2));
                Mouse(wall, true);
                game.Steps(3);
                Assert.False(Block(9, 10).Collidable);

                int raised = 0;
                // Counts raises of the drill's MenuSell event, separately from the state the game
                // switches to.
                Drill.MenuSell += () => raised++;
                Point drill = Screen(Drill.Position);
                // The button is released before each press, because the check counts a raise per
                // press, not per held frame.
                Mouse(drill, false);
                game.Steps(2);
                Mouse(drill, true);
                game.Steps(3);
                Assert.Equal(GameState.MenuSell, game.State);
                game.State = GameState.GamePlaying;
                // Five more frames with the button still held must not raise the event again, so
                // raised stays 1.
                game.Steps(5);
                Assert.Equal(1, raised);

                Mouse(drill, false);
                game.Steps(2);
                Mouse(drill, true);
                game.Steps(2);
                Assert.Equal(2, raised);
                Mouse(drill, false);
                // Leaves the mouse up and the game playing for the next test in the collection.
                game.State = GameState.GamePlaying;
            });
        }

        [Fact]
        public void RightClickThrowsAGrenadeTowardTheCursorHarderForALongerHold()
        {
            game.Run(() =>
            {
                // Opens a room of 4 by 2 blocks, columns 9 to 12 and rows 9 and 10, so the
                // grenades have space to fly.
                Arena(0, new Point(9, 9), new Point(10, 9), new Point(11, 9), new Point(12, 9),
                    new Point(9, 10), new Point(10, 10), new Point(11, 10), new Point(12, 10));
                game.Steps(10);
                var grenades = Private<List<Grenade>>(Drill, "Grenades");
                // One block right of the drill and half a block up, so a throw should go right and
                // upward, with negative Y.
                Point aim = Screen(Drill.Position + new Vector2(S, -S / 2));
                var thrown = new List<Vector2>();
                foreach (int frames in new[] { 15, 30 })
                {
                    // Each throw holds the right button for 15 frames, then 30. The velocity of
                    // the newest grenade is recorded a frame after release.
                    Mouse(aim, false, true);
                    game.Steps(frames);
                    Mouse(aim, false);
                    game.Steps(1);
                    thrown.Add(grenades.Last().Velocity);
                }
                Assert.Equal(2, grenades.Count);
                Assert.True(thrown[0].X > 0 && thrown[0].Y < 0);
                Assert.InRange(thrown[1].Length() / thrown[0].Length(), 1.5f, 2.5f); // twice the hold, twice the speed

                // Each explodes four seconds after its throw, taking blocks of the room's walls.
                game.Steps(250);
                Assert.Empty(grenades);
                // The room's ring of 16 wall blocks: rows 8 and 11 across columns 8 to 13, plus
                // the side blocks (8, 9), (8, 10), (13, 9) and (13, 10).
                var walls = Enumerable.Range(8, 6).SelectMany(x => new[] { Block(x, 8), Block(x, 11) })
                    .Concat(new[] { Block(8, 9), Block(8, 10), Block(13, 9), Block(13, 10) });
                Assert.Contains(walls, l => !l.Collidable);
            });
        }

        [Fact]
        public void PickedUpOreShowsOnTheCargoBarAndInTheSellScreenGroupedByType()
        {
            game.Run(() =>
            {
                Arena(0, new Point(10, 10));
                // Starts from an empty hold, since the fixture's game may carry cargo from other
                // tests.
                Drill.hud.Cargo.cargoItems.Clear();
                game.Steps(10);
                foreach (Lands type in new[] { Lands.Gold, Lands.Coal, Lands.Gold })
                {
                    var ore = new Land();
                    // A loose Gold or Coal block placed at the drill, wrapped in a PickUpItem so
                    // the drill collects it on the next frame.
                    ore.Set(null, Drill.Position, type, game.Ssm.GetRectangle(type.ToString()), true, 0);
                    game.Generator.items.Add(new PickUpItem(Drill.Position, ore, game.Ssm));
                    game.Step();
                }
                // All three items were collected, one per frame.
                Assert.Empty(game.Generator.items);
                // The HUD counts before the drill collects, so the bar shows the last one a frame later.
                game.Step();
                // Three of ten fills 30 of the bar's 100 pixels.
                Assert.NotEqual(Color.Black, game.Pixel(75 + 29, 127));
                Assert.Equal(Color.Black, game.Pixel(75 + 31, 127));

                // F1 opens the sell screen. Its private lines list each type once, in the order
                // first collected, with its count and total value. Two Gold give $400, so $200
                // each.
                Input.SetKeys(Keys.F1);
                game.Step();
                Input.Release();
                Assert.Equal(GameState.MenuSell, game.State);
                Assert.Equal(new[] { "Gold  x2  $400", "Coal  x1  $100" },
                    Private<List<string>>(game.Field<MenuSell>("menuSell"), "lines"));
                game.State = GameState.GamePlaying;
            });
        }

        [Fact]
        public void UpgradesFromTheUpgradeScreenSpeedTheDrillAndShowInstalledModules()
        {
            game.Run(() =>
            {
                Arena(0, new Point(10, 10));
                game.Steps(30);
                // Block (10, 11) is the pocket's floor, which the bottom head cuts.
                Land below = Block(10, 11);
                Input.SetKeys(Keys.Down);
                game.Steps(15);
                // The power cut in the first 15 frames of Down at upgrade level zero. It is the
                // baseline for the ratio below.
                float levelZero = 400 - below.Power;
                // Calls the upgrade screen's non-public handler directly, twice, on the first
                // bottom head.
                MethodInfo upgrade = typeof(InfinidrillGame).GetMethod("menuUpgrade_Upgrade", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < 2; i++)
                    upgrade.Invoke(game.Game, new object[] { Heads(Parts.DrillBottom)[0], false });
                float before = below.Power;
                game.Steps(15);
                Input.Release();
                // After two upgrades, 15 frames must cut between 1.8 and 2.2 times the baseline.
                Assert.InRange(before - below.Power, levelZero * 1.8f, levelZero * 2.2f);

                MethodInfo install = typeof(InfinidrillGame).GetMethod("menuUpgrade_BuyModule", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (Parts module in new[] { Parts.Hull, Parts.Cargo, Parts.Fuel })
                {
                    // Each module goes into the part at X 0, Y 1, so later modules replace earlier
                    // ones there.
                    Part blank = Drill.AllParts.First(p => p.X == 0 && p.Y == 1);
                    install.Invoke(game.Game, new object[] { blank, module });
                    game.Step();
                    Point at = Screen(Drill.Position - new Vector2(0, Helper.DRILL_SIZE));
                    // One drill-part size above the drill's centre, the drawn pixel must match the
                    // centre of the module's own sprite.
                    Assert.Equal(Sprite(module.ToString()), game.Pixel(at.X, at.Y));
                }
                // Puts the layout back, since the module replaced a part of the shared drill.
                Drill.ChangeMap(new int[,] { { 3, 20, 4 }, { 3, 20, 4 }, { 0, 2, 0 } });
            });
        }

        [Fact]
        public void AChangeOfModeBlocksCuttingUntilItFinishes()
        {
            game.Run(() =>
            {
                Arena(0, new Point(10, 10));
                DrillPart bottom = Heads(Parts.DrillBottom)[0];
                Land below = Block(10, 11);
                Input.SetKeys(Keys.Down);
                game.Steps(2);
                int changing = 0;
                // Loops while the bottom head is still changing mode. The limit of 100 frames
                // stops the loop if the change never ends.
                while (bottom.ToDrillMode && changing < 100)
                {
                    // Asking again on the way must not start the change over.
                    bottom.SetDrillMode();
                    // Cutting stays blocked for the whole change, so the floor keeps its full 400
                    // power.
                    Assert.Equal(400f, below.Power);
                    game.Step();
                    changing++;
                }
                // The change takes 13 to 16 frames even though SetDrillMode is called on every one
                // of them.
                Assert.InRange(changing, 13, 16);
                Assert.True(bottom.DrillMode);
                game.Steps(2);
                Input.Release();
                // Two frames after the change ends, the floor is already being cut.
                Assert.True(below.Power < 400f);
            });
        }

        [Fact]
        public void CargoHoldsTenBlocksGroupedByType()
        {
            game.Run(() =>
            {
                // Starts a game only if none exists, because the test uses only the HUD.
                if (game.Drill == null)
                    game.StartNewGame();
                HUD hud = Drill.hud;
                hud.Cargo.cargoItems.Clear();
                // Twelve blocks are offered: 2 Coal, 1 Ruby, then 9 Coal. The hold stops at ten,
                // so 7 of the last 9 fit and Coal totals 2 + 7 = 9. The tuples show the value per
                // unit: 100 for Coal, 1000 for Ruby.
                foreach (Lands type in new[] { Lands.Coal, Lands.Coal, Lands.Ruby }.Concat(Enumerable.Repeat(Lands.Coal, 9)))
                    hud.AddCargoItem(game.Ssm, type);
                Assert.Equal(new[] { (Lands.Coal, 9, 100), (Lands.Ruby, 1, 1000) },
                    hud.Cargo.cargoItems.Select(i => (i.Type, i.Count, i.Value)));
                hud.Cargo.cargoItems.Clear();
            });
        }

        [Fact]
        public void AGrenadeReboundsOffLandAndExplodesWhenItsTimerRunsOut()
        {
            game.Run(() =>
            {
                Arena(0, new Point(10, 10), new Point(11, 10));
                // Starts in the pocket's right cell, 20 pixels below the top of row 10, falling at
                // 600 per second toward the floor at 11*S. The grenade is updated by hand below,
                // not through the drill's list.
                var grenade = new Grenade(new Vector2(11 * S + S / 2, 10 * S + 20), new Vector2(0, 600), game.Ssm, 1f);
                bool rebounded = false;
                var elapsed = TimeSpan.FromSeconds(1 / 60f);
                // The checks treat the last constructor argument as the timer. After 59 frames of
                // 1/60 s, about 0.98 s, the grenade has not exploded. Two more frames, about 1.02
                // s, must make it explode.
                for (int frame = 1; frame <= 59; frame++)
                {
                    grenade.Update(new GameTime(TimeSpan.Zero, elapsed), game.Generator);
                    rebounded |= grenade.Velocity.Y < 0;
                    // The grenade may bounce but must never sink into the floor row.
                    Assert.True(grenade.Rectangle.Bottom <= 11 * S);
                    Assert.False(grenade.Explode);
                }
                Assert.True(rebounded);
                grenade.Update(new GameTime(TimeSpan.Zero, elapsed), game.Generator);
                grenade.Update(new GameTime(TimeSpan.Zero, elapsed), game.Generator);
                Assert.True(grenade.Explode);
            });
        }
    }
}
