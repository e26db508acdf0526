/*
 * Feeds keyboard input to the console base class by comparing each keyboard state with the one
 * from the previous call. Update must be called every frame with the current state. It rebuilds
 * the newly pressed and held key lists that the IConsoleKeyboard properties expose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Infinidrill.Console
{
    public class CommandConsole : CommandConsoleBase, IConsoleKeyboard
    {
        KeyboardState _kbState;
        KeyboardState _prevkbState;

        List<Keys> _previouslyPressed = new List<Keys>();
        List<Keys> _newlyPressed = new List<Keys>();
        List<Keys> _held = new List<Keys>();

        public CommandConsole(Game game, SpriteFont fontToUse, Texture2D fadeImage)
            : base(game, fontToUse)
        {
            FadeImage = fadeImage;
            FadeColor = new Color(0, 0, 0, 150);
            // The console acts as its own IConsoleKeyboard source, and this is set before
            // Initialize runs.
            Keyboard = this;
            Initialize();
        }
        public void Update(GameTime gametime, KeyboardState kbstate)
        {
            float elapsed = (float)gametime.ElapsedGameTime.TotalSeconds;
            _kbState = kbstate;

            // The same two list objects are cleared and refilled on every call, so a reference
            // taken from NewlyPressedKeys or HeldKeys changes on the next Update.
            _newlyPressed.Clear();
            _held.Clear();

            Keys[] pressed = _kbState.GetPressedKeys();
            Keys[] pressedLastFrame = _prevkbState.GetPressedKeys();

            foreach (var key in pressed)
            {
                bool found = false;
                foreach (var lastkey in pressedLastFrame)
                {
                    if (lastkey == key)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    _newlyPressed.Add(key);
                else
                    _held.Add(key);
            }

            // This is saved last so the next call compares against it. A key counts as new when it
            // was up at the previous call, which is not necessarily the previous frame.
            _prevkbState = _kbState;
        }

        /**********************************************************
         * Implementing IConsoleKeyboard
         * *******************************************************/
        public KeyboardState CurrentKeyboardState { get { return _kbState; } }
        public IList<Keys> NewlyPressedKeys { get { return _newlyPressed; } }
        public IList<Keys> HeldKeys { get { return _held; } }
    }
}
