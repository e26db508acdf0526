/*
 * Holds a base class for menus that polls the mouse and keyboard on every Update and keeps one
 * selected item among its menu items. Mouse handling runs first, then keyboard handling, then only
 * the selected items get their own Update. Keys act when they are released: each call compares the
 * keys held on the previous call with the current keyboard state. Subclasses add the items and
 * implement Submit, which runs when a button or field is activated by a mouse release or by Enter.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Infinidrill.Menu {
    public abstract class MenuBase {
        /// <summary>
        /// The previous mouse state is kept so that a release is seen as "up now, pressed last
        /// call".
        /// </summary>
        private MouseState mouseStateCurrent;
        private MouseState mouseStatePrevious;
        private KeyboardState keyboardStateCurrent;
        private KeyboardState keyboardStatePrevious;
        /// <summary>
        /// This holds the keys that were down on the last Update. It is null before the first
        /// Update, so no key acts on that call.
        /// </summary>
        private Keys[] keysPressedPrevious;
        private List<MenuItem> menuItems;
        /// <summary>
        /// Maps the digit keys to the text that gets appended to the selected input item.
        /// </summary>
        private Dictionary<Keys, string> dictionary;
        private SpriteFont menuTitle;
        private Rectangle sourceRectangleBackground;
        protected SpritesheetManager ssm;
        public Rectangle sourceRectangleBlank;
        /// <summary>
        /// These counters track how many Updates in a row an arrow key has been held. Once a
        /// counter passes 20, the value steps on every Update as auto-repeat.
        /// </summary>
        private int rightCount;
        private int leftCount;
        private SoundBank soundBank;
        private string name = "Menu";

        public abstract string[] GetValues();
        public abstract void Submit();

        public Rectangle Background { get { return sourceRectangleBackground; } set { sourceRectangleBackground = value; } }

        public List<MenuItem> MenuItems { get { return menuItems; } set { menuItems = value; } }

        public Dictionary<Keys, string> Dictionary { get { return dictionary; } set { dictionary = value; } }

        public string Name { get { return name; } set { name = value; } }

        public SpriteFont MenuTitle { get { return menuTitle; } set { menuTitle = value; } }

        /// <summary>
        /// The background and blank source rectangles are looked up by name on the shared
        /// spritesheet.
        /// </summary>
        public MenuBase(SpritesheetManager ssm, SoundBank soundbank) {
            this.ssm = ssm;
            sourceRectangleBlank = ssm.GetRectangle( Misc.Blank.ToString() );
            sourceRectangleBackground = ssm.GetRectangle( Misc.bg2.ToString() );
            soundBank = soundbank;

            menuItems = new List<MenuItem>();

            InitDictionary();
        }

        private void InitDictionary() {
            dictionary = new Dictionary<Keys, string>();

            dictionary.Add( Keys.D0, "0" );
            dictionary.Add( Keys.D1, "1" );
            dictionary.Add( Keys.D2, "2" );
            dictionary.Add( Keys.D3, "3" );
            dictionary.Add( Keys.D4, "4" );
            dictionary.Add( Keys.D5, "5" );
            dictionary.Add( Keys.D6, "6" );
            dictionary.Add( Keys.D7, "7" );
            dictionary.Add( Keys.D8, "8" );
            dictionary.Add( Keys.D9, "9" );
        }

        public virtual void Update( GameTime gameTime ) {
            // Mouse
            mouseStateCurrent = Mouse.GetState();

            // While the button is held, every item's Pressed flag is recomputed from a 1x1
            // rectangle at the cursor. The type checks match the exact type only, so subclasses of
            // MenuButton do not take the button branch.
            if (mouseStateCurrent.LeftButton == ButtonState.Pressed) {
                Rectangle mouse = new Rectangle( mouseStateCurrent.X, mouseStateCurrent.Y, 1, 1 );
                foreach (MenuItem item in menuItems) {
                    MenuItem i = item;
                    i.Pressed = mouse.Intersects( i.Rectangle ) ? true : false;

                    if (i.GetType() == typeof( MenuButton )) {
                        // The click cue plays once per press: SoundPlaying is cleared here and
                        // only set again while the cursor is off the button. White replaces the
                        // hover colour that SetSelectedMenuItem has just applied.
                        if (i.Pressed && i.Enabled) {
                            if (i.SoundPlaying) {
                                soundBank.PlayCue( "click1" );
                                i.SoundPlaying = false;
                            }
                            SetSelectedMenuItem( i );
                            i.Color = Color.White;
                        } else {
                            i.SoundPlaying = true;
                        }
                    }
                }
            } else if (mouseStateCurrent.LeftButton == ButtonState.Released && mouseStatePrevious.LeftButton == ButtonState.Pressed) {
                foreach (MenuItem i in menuItems) {
                    if (!i.Enabled) {
                        continue;
                    } else if (i.Pressed) {
                        // Released over it, so staying on it does not tick again.
                        i.SoundPlaying = true;
                        if (i.GetType() == typeof( MenuInput )) {
                            i.Pressed = false;
                            SetSelectedMenuItem( i );
                        } else if (i.GetType() == typeof( MenuButton ) || i.GetType() == typeof( MenuField )) {
                            Submit();
                            break;
                        }
                    }
                }
            } else {
                // Hovering
                Rectangle mouse = new Rectangle( mouseStateCurrent.X, mouseStateCurrent.Y, 1, 1 );
                // Hovering plays the tick cue once on entering a button, then re-arms it when the
                // cursor leaves. This also moves the selection to the hovered button.
                foreach (MenuItem item in menuItems) {
                    MenuItem i = item;
                    if (!i.Enabled) {
                        continue;
                    } else if (i.GetType() == typeof( MenuButton )) {
                        if (mouse.Intersects( i.Rectangle )) {
                            if (!i.SoundPlaying) {
                                soundBank.PlayCue( "tick4" );
                                i.SoundPlaying = true;
                            }

                            i.Color = ((MenuButton)i).HoverColor;

                            SetSelectedMenuItem( i );
                        } else {
                            i.SoundPlaying = false;
                        }
                    }
                }
            }

            // This is stored after handling so that the next call can detect the release edge.
            mouseStatePrevious = mouseStateCurrent;

            // Keboard
            keyboardStateCurrent = Keyboard.GetState();

            if (keysPressedPrevious != null) {
                foreach (Keys k in keysPressedPrevious) {
                    // A digit is appended when its key is released. The text goes to the first
                    // selected input item, so pressing 4 and then 2 yields "42".
                    if (dictionary.ContainsKey( k )) {
                        if (keyboardStateCurrent.IsKeyUp( k )) {
                            foreach (MenuItem item in menuItems) {
                                MenuItem i = item;
                                if (i.GetType() == typeof( MenuInput )) {
                                    if (i.Selected) {
                                        i.Value += dictionary[k];
                                        break;
                                    }
                                }
                            }
                        }
                    } else if (k == Keys.Back) {
                        foreach (MenuItem item in menuItems) {
                            MenuItem i = item;
                            if (i.GetType() == typeof( MenuInput )) {
                                if (i.Selected) {
                                    if (keyboardStateCurrent.IsKeyUp( k )) {
                                        // A null or empty value is left unchanged, so Backspace on
                                        // an empty field does nothing.
                                        if (!string.IsNullOrEmpty( i.Value )) {
                                            i.Value = i.Value.Remove( i.Value.Length - 1 );
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    } else if (k == Keys.Up) {
                        // Up and Down wrap around the list through PreviousMenuItem and
                        // NextMenuItem. These index menuItems[0] when nothing is selected, so the
                        // list must not be empty.
                        if (keyboardStateCurrent.IsKeyUp( Keys.Up )) {
                            MenuItem item = PreviousMenuItem();
                            SetSelectedMenuItem( item );
                        }
                    } else if (k == Keys.Down) {
                        if (keyboardStateCurrent.IsKeyUp( Keys.Down )) {
                            MenuItem item = NextMenuItem();
                            SetSelectedMenuItem( item );
                        }
                    } else if (k == Keys.Left) {
                        // A tap gives one step on release and resets the counter. While the key is
                        // held, the counter rises each Update. From the 21st held Update on, the
                        // value steps every Update, and releasing the key adds one more step.
                        if (keyboardStateCurrent.IsKeyUp( Keys.Left )) {
                            leftCount = 0;
                            DecreaseSelectedMenuItemValue();
                        } else {
                            leftCount++;
                            if (leftCount > 20) {
                                DecreaseSelectedMenuItemValue();
                            }
                        }
                    } else if (k == Keys.Right) {
                        if (keyboardStateCurrent.IsKeyUp( Keys.Right )) {
                            rightCount = 0;
                            IncreaseSelectedMenuItemValue();
                        } else {
                            rightCount++;
                            if (rightCount > 20) {
                                IncreaseSelectedMenuItemValue();
                            }
                        }
                    } else if (k == Keys.Enter) {
                        // Enter activates the selected item on release, but only if it is exactly
                        // a button or a field.
                        if (keyboardStateCurrent.IsKeyUp( Keys.Enter )) {
                            MenuItem item = GetSelectedMenuItem();
                            if (item != null) {
                                if (item.GetType() == typeof( MenuButton ) || item.GetType() == typeof( MenuField )) {
                                    Submit();
                                }
                            }
                        }
                    }
                }
            }

            // This snapshot becomes the "held last call" set that the next Update compares
            // against.
            keysPressedPrevious = keyboardStateCurrent.GetPressedKeys();


            keyboardStatePrevious = keyboardStateCurrent;

            // Only selected items get a per-frame Update. Normally that is a single item, because
            // SetSelectedMenuItem deselects all the others.
            foreach (MenuItem item in menuItems) {
                MenuItem i = item;
                if (i.Selected) {
                    i.Update( gameTime );
                }
            }
        }
        /// <summary>
        /// This does nothing when no item is selected or the selected item is not exactly a slider
        /// type. A numeric slider steps up, and a text slider moves to its next option.
        /// </summary>
        private void IncreaseSelectedMenuItemValue() {
            MenuItem item = GetSelectedMenuItem();
            if (item == null) {
                return;
            }

            if (item.GetType() == typeof( MenuSlider )) {
                ((MenuSlider)item).Increase();
            } else if (item.GetType() == typeof( MenuSliderText )) {
                ((MenuSliderText)item).NextOption();
            }
        }

        /// <summary>
        /// This mirrors IncreaseSelectedMenuItemValue, stepping a slider down or moving a text
        /// slider to its previous option.
        /// </summary>
        private void DecreaseSelectedMenuItemValue() {
            MenuItem item = GetSelectedMenuItem();
            if (item == null) {
                return;
            }
            if (item.GetType() == typeof( MenuSlider )) {
                ((MenuSlider)item).Decrease();
            } else if (item.GetType() == typeof( MenuSliderText )) {
                ((MenuSliderText)item).PreviousOption();
            }
        }

        /// <summary>
        /// This keeps at most one item selected. It clears every item and resets each button to its
        /// regular colour before highlighting the new one. The argument must not be null, because
        /// its type is read.
        /// </summary>
        protected void SetSelectedMenuItem( MenuItem menuItem ) {
            foreach (MenuItem i in menuItems) {
                i.Selected = false;
                if (i.GetType() == typeof( MenuButton )) {
                    i.Color = ((MenuButton)i).RegularColor;
                }
            }

            if (menuItem.GetType() == typeof( MenuButton )) {
                menuItem.Color = ((MenuButton)menuItem).HoverColor;
            }

            menuItem.Selected = true;
        }

        /// <summary>
        /// Returns the first selected item in list order, or null when none is selected.
        /// </summary>
        protected MenuItem GetSelectedMenuItem() {
            foreach (MenuItem i in menuItems) {
                if (i.Selected) {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// The selection wraps around: with three items and index 2 selected, the result is index
        /// 0. When nothing is selected, the first item is returned. Null comes back only if the
        /// selected item is not in the list.
        /// </summary>
        protected MenuItem NextMenuItem() {
            MenuItem menuItem = GetSelectedMenuItem();

            if (menuItem == null) {
                return menuItems[0];
            }

            for (int i = 0; i < menuItems.Count; i++) {
                if (menuItems[i] == menuItem) {
                    if (i == menuItems.Count - 1) {
                        return menuItems[0];
                    } else {
                        return menuItems[i + 1];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// With index 0 selected, the result is the last item. When nothing is selected, the first
        /// item is returned, as in NextMenuItem.
        /// </summary>
        protected MenuItem PreviousMenuItem() {
            MenuItem menuItem = GetSelectedMenuItem();

            if (menuItem == null) {
                return menuItems[0];
            }

            for (int i = 0; i < menuItems.Count; i++) {
                if (menuItems[i] == menuItem) {
                    if (i == 0) {
                        return menuItems[menuItems.Count - 1];
                    } else {
                        return menuItems[i - 1];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The background is stretched over the whole viewport, and the items are drawn inside this
        /// one Begin/End pair. Buttons use the font passed in, while every other item uses the
        /// MenuTitle font.
        /// </summary>
        public virtual void Draw( SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd ) {
            spriteBatch.Begin();
            spriteBatch.Draw( ssm.GetSpriteSheet(), gd.Viewport.Bounds, sourceRectangleBackground, Color.White );

            foreach (MenuItem item in menuItems) {
                if (item.GetType() == typeof( MenuButton )) {
                    item.Draw( spriteBatch, font, gd );
                } else {
                    item.Draw( spriteBatch, menuTitle, gd );
                }
            }

           
            spriteBatch.End();
        }
    }
}
