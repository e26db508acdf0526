/*
 * Drives the game's menus through the shared GameFixture. Each test runs its body on the game
 * thread with Run, sets the state, feeds keys and the pointer through Input, and steps the game's
 * own Update and Draw. It then checks private game and menu fields read by reflection. The fixture
 * is shared by the "Game" collection, so tests release input and set the state themselves, and a
 * new game starts only when no drill exists yet. TestMenu checks MenuBase selection and submit
 * rules on a menu that is updated directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Infinidrill.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Infinidrill.Tests
{
    /// <summary>
    /// The game's own menus, driven through its Update and Draw with real keys and mouse.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture game;

        /// <summary>
        /// xUnit hands in the one fixture of the "Game" collection, so a drill, its cash and its
        /// cargo carry over from test to test.
        /// </summary>
        public MenuTests(GameFixture game) { this.game = game; }

        void Step() { game.Step(); }

        /// <summary>
        /// The pointer at (x, y), away from every button unless told.
        /// </summary>
        void Mouse(int x = 790, int y = 5, bool down = false)
        {
            // Only the left button is given; the right button is always left up. SetMouse pumps
            // SDL events, so the next step sees the new position.
            Input.SetMouse(game.Game.Window, x, y, down);
        }

        /// <summary>
        /// Holds the key for one step and releases it for another, so the menu sees a down frame
        /// and then an up frame. step defaults to a full game frame; TestMenu passes its own
        /// Update.
        /// </summary>
        void Tap(Keys key, Action step = null)
        {
            step = step ?? Step;
            Input.SetKeys(key);
            step();
            Input.SetKeys();
            step();
        }

        /// <summary>
        /// Three steps at the centre: hover, press, release. The main menu test shows hover
        /// selects, press only plays a sound, and release submits.
        /// </summary>
        void Click(Rectangle r, Action step = null)
        {
            step = step ?? Step;
            Mouse(r.Center.X, r.Center.Y);
            step();
            Mouse(r.Center.X, r.Center.Y, true);
            step();
            Mouse(r.Center.X, r.Center.Y);
            step();
        }

        /// <summary>
        /// Matches on the start of the title, since some titles carry more text after the name;
        /// First throws if nothing matches.
        /// </summary>
        MenuItem Item(MenuBase menu, string title) { return menu.MenuItems.First(i => i.Title.StartsWith(title)); }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field name fails with a
        /// NullReferenceException.
        /// </summary>
        static T Private<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Back in play with no key held and the pointer parked, then the given F key tapped.
        /// </summary>
        void Play(Keys menuKey)
        {
            if (game.Drill == null)
                game.StartNewGame();
            Input.Release();
            Mouse();
            // The state is set directly, and one step with nothing held runs before the F key is
            // tapped.
            game.State = GameState.GamePlaying;
            Step();
            Tap(menuKey);
        }

        [Fact]
        public void MainMenuTicksOnHoverClicksOnPressSubmitsOnReleaseAndGreysResumeWithoutAWorld()
        {
            game.Run(() =>
            {
                var menu = game.Field<MenuMain>("menuMain");
                // Index 2 is the button that the release below shows leads to MenuOptions.
                var options = (MenuButton)menu.MenuItems[2];
                Input.Release();
                game.State = GameState.MenuMain;
                Mouse();
                Step();

                Mouse(options.Rectangle.Center.X, options.Rectangle.Center.Y);
                Step();
                Assert.True(options.Selected);
                Assert.Equal(options.HoverColor, options.Color);
                Assert.True(options.SoundPlaying); // tick4 played

                Mouse(options.Rectangle.Center.X, options.Rectangle.Center.Y, true);
                Step();
                // The press plays its sound but does not change the state yet.
                Assert.False(options.SoundPlaying); // click1 played
                Assert.Equal(GameState.MenuMain, game.State);

                Mouse(options.Rectangle.Center.X, options.Rectangle.Center.Y);
                Step();
                Assert.Equal(GameState.MenuOptions, game.State);

                string levels = Helper.LEVELS_DIR;
                // A fresh MenuMain reads a new, unique directory path, so no saved world is found.
                // The real path is put back in finally so later tests still see it.
                Helper.LEVELS_DIR = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/");
                try { Assert.False(new MenuMain(game.Ssm, game.SoundBank, game.Game.GraphicsDevice).MenuItems[0].Enabled); }
                finally { Helper.LEVELS_DIR = levels; }
            });
        }

        [Fact]
        public void OptionsOpensWithDownAndEnterAndItsBackFieldReturnsToTheMainMenu()
        {
            game.Run(() =>
            {
                var menu = game.Field<MenuMain>("menuMain");
                Input.Release();
                game.State = GameState.MenuMain;
                Mouse();
                Step();
                // Taps Down at most four times until the item at index 2 is selected, whatever the
                // selection was before.
                for (int i = 0; i < 4 && !menu.MenuItems[2].Selected; i++)
                    Tap(Keys.Down);
                Tap(Keys.Enter);
                Assert.Equal(GameState.MenuOptions, game.State);

                Click(game.Field<MenuOptions>("menuOptions").MenuItems[0].Rectangle);
                Assert.Equal(GameState.MenuMain, game.State);
            });
        }

        [Fact]
        public void SellScreenListsCargoAndCashSellsAllAndGoesBack()
        {
            game.Run(() =>
            {
                if (game.Drill == null)
                    game.StartNewGame();
                HUD hud = game.Drill.hud;
                // Cargo is replaced by one known entry, so Sell All must add 3 × 50 = 150 to the
                // cash.
                hud.Cargo.cargoItems.Clear();
                hud.Cargo.cargoItems.Add(new CargoItem { Type = Lands.Gold, Count = 3, Value = 50 });
                int cash = hud.Cash;

                Play(Keys.F1);
                var menu = game.Field<MenuSell>("menuSell");
                Assert.Equal(GameState.MenuSell, game.State);
                // Each line gives the name, the count and the value of one unit, as in "Gold  x3
                // $50".
                Assert.Equal(new[] { "Gold  x3  $50" }, Private<List<string>>(menu, "lines"));
                Assert.Equal(cash, Private<int>(menu, "cash"));

                Click(Item(menu, "Sell All").Rectangle);
                Assert.Equal(cash + 150, hud.Cash);
                Assert.Empty(hud.Cargo.cargoItems);
                // After selling, both the listed lines and the cash shown on the screen are
                // refreshed, not just the HUD.
                Assert.Empty(Private<List<string>>(menu, "lines"));
                Assert.Equal(cash + 150, Private<int>(menu, "cash"));

                Click(Item(menu, "Back").Rectangle);
                Assert.Equal(GameState.GamePlaying, game.State);
            });
        }

        [Fact]
        public void BuyScreenShowsTheCashAndBackReturnsToPlay()
        {
            game.Run(() =>
            {
                Play(Keys.F2);
                var menu = game.Field<MenuBuy>("menuBuy");
                Assert.Equal(GameState.MenuBuy, game.State);
                Assert.Equal(game.Drill.hud.Cash, Private<int>(menu, "cash"));

                // Of the two buttons, one Down from Buy reaches Back.
                if (!Item(menu, "Back").Selected)
                    Tap(Keys.Down);
                Tap(Keys.Enter);
                Assert.Equal(GameState.GamePlaying, game.State);
            });
        }

        [Fact]
        public void UpgradeScreenShowsPartSpritesInstallsAModuleUpgradesItAndGoesBack()
        {
            game.Run(() =>
            {
                Play(Keys.F3);
                var menu = game.Field<MenuUpgrade>("menuUpgrade");
                Vehicle drill = game.Drill;
                Assert.Equal(GameState.MenuUpgrade, game.State);

                // The blank module's tile shows the BlankPart sprite, not the whole sheet.
                var tiles = Private<Dictionary<Rectangle, Part>>(menu, "partSelections");
                // partSelections maps each tile's screen rectangle to its part.
                var blank = tiles.First(t => t.Value is BlankPart);
                Rectangle source = game.Ssm.GetRectangle(Parts.BlankPart.ToString());
                var sprite = new Color[1];
                game.Ssm.GetSpriteSheet().GetData(0, new Rectangle(source.Center.X, source.Center.Y, 1, 1), sprite, 0, 1);
                Color shown = game.Pixel(blank.Key.Center.X, blank.Key.Center.Y);
                // The sum of the absolute R, G and B differences must stay under 30, so small
                // colour changes from drawing still pass.
                Assert.True(Math.Abs(shown.R - sprite[0].R) + Math.Abs(shown.G - sprite[0].G) + Math.Abs(shown.B - sprite[0].B) < 30,
                    shown + " against " + sprite[0]);

                Click(blank.Key);
                // Only the first two words of each title are compared, so any text after them is
                // ignored.
                Assert.Equal(new[] { "Install Hull", "Install Cargo", "Install Fuel", "Back" },
                    menu.MenuItems.Select(i => string.Join(" ", i.Title.Split(' ').Take(2))));

                Click(Item(menu, "Install Cargo").Rectangle);
                // After the install, exactly one part sits at the blank tile's grid position, and
                // it must be a cargo part.
                Part cargo = drill.AllParts.Single(p => p.X == blank.Value.X && p.Y == blank.Value.Y);
                Assert.IsType<CargoPart>(cargo);

                int level = cargo.Level;
                Click(Item(menu, "Upgrade").Rectangle);
                Assert.Equal(level + 1, cargo.Level);
                // Reloading the map from file shows that the new level was saved at the part's
                // position.
                drill.LoadMapFromFile();
                Assert.Equal(cargo.Level, drill._level[cargo.X, cargo.Y]);

                Click(Item(menu, "Back").Rectangle);
                Assert.Equal(GameState.GamePlaying, game.State);
            });
        }

        [Fact]
        public void DrillShopStepsLayoutsBuysTheShownOneAndMarksItPurchased()
        {
            game.Run(() =>
            {
                // Sets currentMap to 1, so the shop opens on _1x1. Assert.Same checks that Right
                // and Left switch between the very layout arrays held by Helper.
                Helper.currentMap = 1;
                Play(Keys.F4);
                var menu = game.Field<MenuDrillShop>("menuShop");
                Assert.Equal(GameState.MenuDrillShop, game.State);

                Tap(Keys.Right);
                Assert.Same(Helper._1x2, Private<int[,]>(menu, "map"));
                Tap(Keys.Left);
                Assert.Same(Helper._1x1, Private<int[,]>(menu, "map"));

                Click(Item(menu, "Buy Drill").Rectangle);
                // Assert.Equal compares the arrays element by element, since the drill need not
                // hold the same array.
                Assert.Equal(Helper._1x1, game.Drill._map);
                // A purchased layout's frame is filled silver.
                Assert.Equal(Color.Silver, game.Pixel(10, 50));

                Click(Item(menu, "Back").Rectangle);
                Assert.Equal(GameState.GamePlaying, game.State);
            });
        }

        /// <summary>
        /// A button and two inputs, counting Submits, updated directly.
        /// </summary>
        class TestMenu : MenuBase
        {
            /// <summary>
            /// Counts calls to Submit, so a test can tell whether a release submitted.
            /// </summary>
            public int Submits;

            public TestMenu(GameFixture game) : base(game.Ssm, game.SoundBank)
            {
                // One button, then an empty input, then an input holding "7"; the selection starts
                // on the button.
                MenuItems.Add(new MenuButton(100, 100, 100, 30, "A", false, game.Ssm));
                MenuItems.Add(new MenuInput(100, 150, 100, 30, "B", game.Ssm));
                MenuItems.Add(new MenuInput(100, 200, 100, 30, "C", game.Ssm, "7"));
                SetSelectedMenuItem(MenuItems[0]);
            }

            public override string[] GetValues() { return null; }
            public override void Submit() { Submits++; }
        }

        TestMenu NewTestMenu(out Action step)
        {
            var menu = new TestMenu(game);
            // Updates only this menu with a zero GameTime; no game frame or Draw runs.
            step = () => menu.Update(new GameTime());
            Input.Release();
            Mouse();
            step();
            return menu;
        }

        [Fact]
        public void UpAndDownWrapTheSelection()
        {
            game.Run(() =>
            {
                Action step;
                var menu = NewTestMenu(out step);
                // Up from the first item wraps to the last, and Down from the last wraps back to
                // the first, with exactly one item selected.
                Tap(Keys.Up, step);
                Assert.True(menu.MenuItems[2].Selected);
                Tap(Keys.Down, step);
                Assert.True(menu.MenuItems[0].Selected);
                Assert.Equal(1, menu.MenuItems.Count(i => i.Selected));
            });
        }

        [Fact]
        public void ReleasingOffTheButtonPressedDoesNotSubmitAndClickingAnInputSelectsIt()
        {
            game.Run(() =>
            {
                Action step;
                var menu = NewTestMenu(out step);
                // Pressing on button A's centre, dragging off to (400, 400) and releasing there
                // must not submit.
                Mouse(150, 115, true);
                step();
                Mouse(400, 400, true);
                step();
                Mouse(400, 400);
                step();
                Assert.Equal(0, menu.Submits);

                // Clicking the input holding "7" selects it, and a click on an input does not
                // submit.
                Click(menu.MenuItems[2].Rectangle, step);
                Assert.True(menu.MenuItems[2].Selected);
                Assert.Equal(0, menu.Submits);
            });
        }
    }
}
