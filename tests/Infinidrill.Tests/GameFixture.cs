using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Infinidrill.Tests
{
    /// <summary>
    /// The real game, loaded once under Xvfb on a thread of its own: the GL context belongs to the
    /// thread that made it, so each test runs its body through Run.
    /// </summary>
    public class GameFixture : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        TimeSpan total;

        public InfinidrillGame Game { get; private set; }
        public SpritesheetManager Ssm { get { return Field<SpritesheetManager>("ssm"); } }
        public SoundBank SoundBank { get { return Field<SoundBank>("soundBank"); } }
        public Generator Generator { get { return Field<Generator>("generator"); } }
        public Vehicle Drill { get { return Field<Vehicle>("drill"); } }
        public GameState State { get { return Field<GameState>("state"); } set { SetField("state", value); } }

        public GameFixture()
        {
            Exception failure = null;
            var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    Game = new InfinidrillGame();
                    Game.RunOneFrame();
                }
                catch (Exception e) { failure = e; }
                ready.Set();
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true }.Start();
            ready.Wait();
            if (failure != null)
                throw failure;
        }

        public void Run(Action action)
        {
            Exception failure = null;
            var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
                done.Set();
            });
            done.Wait();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        public T Field<T>(string name) { return (T)typeof(InfinidrillGame).GetField(name, Private).GetValue(Game); }
        public void SetField(string name, object value) { typeof(InfinidrillGame).GetField(name, Private).SetValue(Game, value); }
        public void Call(string method) { typeof(InfinidrillGame).GetMethod(method, Private).Invoke(Game, null); }

        /// <summary>
        /// One frame of the game's own Update and Draw, the window counting as active.
        /// </summary>
        public void Step(float seconds = 1 / 60f)
        {
            object platform = typeof(Game).GetField("Platform", Private).GetValue(Game);
            platform.GetType().GetProperty("IsActive").SetValue(platform, true);
            var elapsed = TimeSpan.FromSeconds(seconds);
            total += elapsed;
            var gameTime = new GameTime(total, elapsed);
            typeof(InfinidrillGame).GetMethod("Update", Private).Invoke(Game, new object[] { gameTime });
            typeof(InfinidrillGame).GetMethod("Draw", Private).Invoke(Game, new object[] { gameTime });
        }

        public Color Pixel(int x, int y)
        {
            var pixel = new Color[1];
            Game.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        public void Steps(int count, float seconds = 1 / 60f)
        {
            for (int i = 0; i < count; i++)
                Step(seconds);
        }

        /// <summary>
        /// New Game as the main menu raises it, stepped until play starts; eachStep runs after
        /// every step.
        /// </summary>
        public void StartNewGame(Action eachStep = null)
        {
            Input.Release();
            SetField("firstLoad", true);
            SetField("filesNotDone", true);
            Call("menuMain_NewGame");
            for (int i = 0; i < 1000 && State != GameState.GamePlaying; i++)
            {
                Step();
                eachStep?.Invoke();
            }
            Assert.Equal(GameState.GamePlaying, State);
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// Keys through MonoGame's own key list; the mouse through the X server (XTest), where
    /// MonoGame reads it.
    /// </summary>
    public static class Input
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XSync(IntPtr display, int discard);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, int isPress, ulong delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);

        static IntPtr display;
        static bool left, right;

        /// <summary>
        /// Lets MonoGame's SDL see what the X server was told, since Step runs no event loop.
        /// </summary>
        public static void Pump()
        {
            var pump = (Delegate)typeof(Game).Assembly.GetType("Sdl").GetField("PumpEvents").GetValue(null);
            pump.DynamicInvoke();
        }

        public static void SetKeys(params Keys[] keys)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new List<Keys>(keys) });
        }

        /// <summary>
        /// Puts the pointer at (x, y) in the game window with the buttons as given.
        /// </summary>
        public static void SetMouse(GameWindow window, int x, int y, bool leftPressed = false, bool rightPressed = false)
        {
            if (display == IntPtr.Zero)
                display = XOpenDisplay(IntPtr.Zero);
            XTestFakeMotionEvent(display, -1, window.ClientBounds.X + x, window.ClientBounds.Y + y, 0);
            if (leftPressed != left)
                XTestFakeButtonEvent(display, 1, leftPressed ? 1 : 0, 0);
            if (rightPressed != right)
                XTestFakeButtonEvent(display, 3, rightPressed ? 1 : 0, 0);
            left = leftPressed;
            right = rightPressed;
            XSync(display, 0);
            Pump();
        }

        /// <summary>
        /// No key held and no button down.
        /// </summary>
        public static void Release()
        {
            SetKeys();
            if (display != IntPtr.Zero && (left || right))
            {
                if (left) XTestFakeButtonEvent(display, 1, 0, 0);
                if (right) XTestFakeButtonEvent(display, 3, 0, 0);
                left = right = false;
                XSync(display, 0);
                Pump();
            }
        }
    }
}
