/*
 * Checks that the game starts correctly. It loads a sprite rectangle for every enum name and the
 * particle sprites, and its shader exposes a ScrollMatrix parameter. A frame counter component is
 * present, and the main menu draws its background sprite. Every sound cue the game names plays and
 * accepts its variables. The command console separates newly pressed keys from held ones. All
 * three tests run inside the shared "Game" fixture.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Infinidrill.Tests
{
    [Collection("Game")]
    public class StartupTests
    {
        readonly GameFixture game;

        public StartupTests(GameFixture game) { this.game = game; }

        [Fact]
        public void GameLoadsItsContentAndDrawsTheMainMenu()
        {
            game.Run(() =>
            {
                game.State = GameState.MenuMain;
                // One step draws the main menu, so the back buffer holds that frame when it is
                // read below.
                game.Step();

                var names = new List<string>();
                foreach (Type type in new[] { typeof(Misc), typeof(Parts), typeof(Lands) })
                    names.AddRange(Enum.GetNames(type));
                names.AddRange(new[] { "Flame", "smoke", "explosion" });
                foreach (string name in names)
                    Assert.False(game.Ssm.GetRectangle(name).IsEmpty, name);

                Effect effect = game.Field<Effect>("_effect");
                // Fails if the effect has no parameter with this name.
                effect.Parameters["ScrollMatrix"].SetValue(Matrix.Identity);
                Assert.Contains(game.Game.Components, c => c is FrameRateCounter);

                // Above the title the frame shows the menus' background sprite.
                var pixel = new Color[1];
                // Samples x 400, y 5, near the top middle of the frame.
                game.Game.GraphicsDevice.GetBackBufferData(new Rectangle(400, 5, 1, 1), pixel, 0, 1);
                var background = new Color[1];
                Rectangle bg2 = game.Ssm.GetRectangle(Misc.bg2.ToString());
                game.Ssm.GetSpriteSheet().GetData(0, new Rectangle(bg2.Center.X, bg2.Center.Y, 1, 1), background, 0, 1);
                Assert.Equal(background[0], pixel[0]);
            });
        }

        [Fact]
        public void EveryCueTheCodeNamesPlaysAndTakesItsVariables()
        {
            game.Run(() =>
            {
                foreach (string name in new[] { "drill2", "rocket", "dirt3", "waterhighpitch", "plop", "grenadelaunch", "click1", "tick4", "explosion" })
                {
                    // A new cue per name. Volume and RocketPitch are set on every cue, so each one
                    // must accept both.
                    var cue = game.SoundBank.GetCue(name);
                    cue.SetVariable("Volume", 85);
                    cue.SetVariable("RocketPitch", -5);
                    cue.Play();
                    Assert.True(cue.IsPlaying, name);
                }

                // Pitch bottoms out at -8, where the idle drill loop settles.
                var drill = game.SoundBank.GetCue("drill2");
                drill.SetVariable("Pitch", -8.5f);
                Assert.Equal(-8f, drill.GetVariable("Pitch"));
            });
        }

        [Fact]
        public void ConsoleReportsAKeyStillDownAsHeldAndOnlyItsFirstFrameAsNew()
        {
            game.Run(() =>
            {
                var console = new Infinidrill.Console.CommandConsole(game.Game,
                    game.Game.Content.Load<SpriteFont>("Fonts/debug"), null);
                // On the first update A has just gone down, so it counts as new and not as held.
                console.Update(new GameTime(), new KeyboardState(Keys.A));
                Assert.Equal(new[] { Keys.A }, console.NewlyPressedKeys);
                Assert.Empty(console.HeldKeys);

                // A is still down, so it moves to held, and only B, which just went down, is new.
                console.Update(new GameTime(), new KeyboardState(Keys.A, Keys.B));
                Assert.Equal(new[] { Keys.B }, console.NewlyPressedKeys);
                Assert.Equal(new[] { Keys.A }, console.HeldKeys);
            });
        }
    }
}
