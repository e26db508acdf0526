/*
 * Runs the upgrade screen: a scaled map of the vehicle's parts on the left, and details and
 * purchase buttons for the clicked part on the right. UpdateMenu must run before Update or Draw,
 * because it builds the click rectangles, panel rectangles and tile sizes they use, and it stores
 * the vehicle that Draw reads the cash from. A mouse click picks a rectangle and its part, which
 * rebuilds the buttons. Submit then turns the chosen button into a Back, BuyModule or Upgrade
 * event for outside code. Calling UpdateMenu again afterwards keeps the selection on the part at
 * the same grid position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Infinidrill.Menu
{
    class MenuUpgrade : MenuBase
    {
        /// <summary>
        /// Handlers take the selected part. The first also gets the module type to install, and the
        /// third gets a flag that is true when the engine strip, rather than the part itself, was
        /// picked.
        /// </summary>
        public delegate void UpgradeHandler(Part part, Parts type);
        public delegate void UpgradeHandler2();
        public delegate void UpgradeHandler3(Part part, bool engine);
        public event UpgradeHandler2 Back;
        public event UpgradeHandler BuyModule;
        public event UpgradeHandler3 Upgrade;

        /// <summary>
        /// Maps click areas in screen pixels to the part they select. A drill part owns two
        /// entries: its head outside the grid and a thin engine strip across its tile.
        /// Dictionary.Add throws if two entries share one rectangle.
        /// </summary>
        Dictionary<Rectangle, Part> partSelections = new Dictionary<Rectangle, Part>();

        int[,] map;
        Part SelectedPart;
        /// <summary>
        /// Records which rectangle was clicked, which tells a drill part's head from its engine
        /// strip, since both share the same SelectedPart.
        /// </summary>
        Rectangle Selection;
        GraphicsDevice gd;
        Vehicle drill;
        public MenuUpgrade(SpritesheetManager ssm, SoundBank soundBank, GraphicsDevice gd)
            : base(ssm, soundBank)
        {
            sourceRectangleBlank = ssm.GetRectangle(Misc.Blank.ToString());

            this.gd = gd;
            // Until UpdateMenu runs and a part is clicked, Back is the only button.
            MenuItems.Add(new MenuButton(5, gd.Viewport.Height - 53, 140, 48, "Back", false, ssm));

            foreach (var b in MenuItems) b.Texture = ssm.GetSpriteSheet();

            SetSelectedMenuItem(MenuItems[0]);
            Name = "Upgrade";
        }

        public override string[] GetValues()
        {
            return null;
        }

        /// <summary>
        /// Dispatches on the selected button's title. The install titles carry a second "$1000"
        /// line, so they are matched by substring, while Back and Upgrade need an exact match.
        /// </summary>
        public override void Submit()
        {
            var mi = GetSelectedMenuItem();
            if (mi.Title == "Back")
                Back();
            else if (mi.Title.IndexOf("Install Hull Module") != -1)
            {
                BuyModule(SelectedPart, Parts.Hull);
            }
            else if (mi.Title.IndexOf("Install Fuel Module") != -1)
            {
                BuyModule(SelectedPart, Parts.Fuel);
            }
            else if (mi.Title.IndexOf("Install Cargo Module") != -1)
            {
                BuyModule(SelectedPart, Parts.Cargo);
            }
            else if (mi.Title == "Upgrade")
            {
                // Only engine strips have a side of engineSize. A part tile or drill head is
                // tileSize square, about three times larger, so this picks the engine for a strip
                // and the part otherwise.
                if (Selection.Height == engineSize || Selection.Width == engineSize)
                    Upgrade(SelectedPart, true);
                else
                    Upgrade(SelectedPart, false);
            }
        }

        /// <summary>
        /// Rebuilds the whole layout from the vehicle's map and parts, clearing the old click areas
        /// first.
        /// </summary>
        public void UpdateMenu(Vehicle drill, GraphicsDevice gd, bool AddedModule = true)
        {
            this.drill = drill;

            partSelections.Clear();
            map = drill._map;
            // The map's second index runs horizontally and its first vertically. Two spare columns
            // leave room for the left and right drill heads, and one spare row for the bottom
            // head.
            int rows = map.GetUpperBound(1) + 1 + 2;
            int cols = map.GetUpperBound(0) + 1 + 1;
            // The left panel takes two thirds of the viewport width less a 25-pixel gap, and the
            // right panel takes the rest. At 1280x720 the left panel is 828 by 620.
            int menuWidth = (int)(gd.Viewport.Width * 0.66666f) -25;
            int menuHeight = gd.Viewport.Height - 100;

            // The tile is the largest that fits the padded grid both ways, shrunk by 1.5 for
            // margin, and the engine strip is a third of it. For a 5x5 map at 1280x720: min(828/7,
            // 620/6) = 103, then 68, giving an engineSize of 22.
            int tileSize = Math.Min(menuWidth / rows, menuHeight / cols);
            tileSize = (int)(tileSize / 1.5f);
            engineSize = (int)(tileSize / 3f);

            // Centres the padded grid in the left panel, shifted one tile right so a left drill
            // head stays inside. With the numbers above, pos is (249, 151).
            pos = new Vector2(menuWidth/2-(tileSize*rows)/2 + 5 + tileSize, menuHeight/2-(tileSize*cols)/2 + 45);
            r1 = new Rectangle(5, 45, menuWidth, menuHeight);
            r2 = new Rectangle(menuWidth + 25, 45, gd.Viewport.Width - menuWidth - 30, menuHeight);

            Rectangle r;
            foreach (var p in drill.AllParts)
            {
                // A part's Y picks the screen column and its X picks the screen row.
                r = new Rectangle((p.Y * tileSize) + (int)pos.X, (p.X * tileSize) + (int)pos.Y, tileSize, tileSize);

                // This is an exact type test, so a class derived from DrillPart would be treated
                // as a plain part.
                if (p.GetType() == typeof(DrillPart))
                {
                    if (((DrillPart)p).Type == Parts.DrillBottom)
                    {
                        // The head area sits one tile below with a 5-pixel gap. The engine strip
                        // is a horizontal band through the tile's middle, for example rows 23 to
                        // 44 of a 68-pixel tile.
                        partSelections.Add(new Rectangle(r.X, r.Y + tileSize + 5, r.Width, r.Height), p);
                        partSelections.Add(new Rectangle(r.X, r.Y + r.Height / 2 - engineSize / 2, r.Width, engineSize), p);
                    }
                    else if (((DrillPart)p).Type == Parts.DrillLeft)
                    {
                        // Left and right heads sit one tile out to the side with a 5-pixel gap,
                        // and their engine strips run vertically through the tile's middle.
                        partSelections.Add(new Rectangle(r.X - tileSize - 5, r.Y, r.Width, r.Height), p);
                        partSelections.Add(new Rectangle(r.X + r.Width / 2 - engineSize / 2, r.Y, engineSize, r.Height), p);
                    }
                    else if (((DrillPart)p).Type == Parts.DrillRight)
                    {
                        partSelections.Add(new Rectangle(r.X + tileSize + 5, r.Y, r.Width, r.Height), p);
                        partSelections.Add(new Rectangle(r.X + r.Width / 2 - engineSize / 2, r.Y, engineSize, r.Height), p);
                    }
                }
                else
                {
                    partSelections.Add(r, p);
                }

                // If the vehicle now holds a different object at the selected grid position, the
                // selection moves to it, so its highlight, details and buttons follow the new
                // part.
                if (SelectedPart != null && SelectedPart.X == p.X && SelectedPart.Y == p.Y)
                    SelectedPart = p;
            }

            UpdateMenuButtons();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            mouseStateCurrent = Mouse.GetState();

            // A click counts on the frame the left button is released after being pressed, so
            // holding the button down selects nothing until release.
            if (mouseStateCurrent.LeftButton == ButtonState.Released && mouseStatePrevious.LeftButton == ButtonState.Pressed)
            {
                Rectangle r = new Rectangle(mouseStateCurrent.X, mouseStateCurrent.Y, 1, 1);

                // The loop does not stop at the first hit. If rectangles overlap, the last one
                // enumerated wins, and the buttons are rebuilt for each hit.
                foreach (var p in partSelections)
                {
                    if (r.Intersects(p.Key))
                    {
                        Selection = p.Key;
                        SelectedPart = p.Value;

                        UpdateMenuButtons();
                    }
                }
            }

            mouseStatePrevious = mouseStateCurrent;
        }

        /// <summary>
        /// Replaces every button. An empty slot gets three install buttons stacked upward from the
        /// right panel's bottom, 41 pixels apart; any other part gets one Upgrade button; Back is
        /// always added last.
        /// </summary>
        private void UpdateMenuButtons()
        {
            MenuItems.Clear();

            if (SelectedPart != null)
            {
                if (SelectedPart.GetType() == typeof(BlankPart))
                {
                    MenuItems.Add(new MenuButton(r2.X + 5, r2.Y + r2.Height - 122, r2.Width - 10, 35, "Install Hull Module\n$1000", false, ssm));
                    MenuItems.Add(new MenuButton(r2.X + 5, r2.Y + r2.Height - 81, r2.Width - 10, 35, "Install Cargo Module\n$1000", false, ssm));
                    MenuItems.Add(new MenuButton(r2.X + 5, r2.Y + r2.Height - 40, r2.Width - 10, 35, "Install Fuel Module\n$1000", false, ssm));
                }
                else
                {
                    MenuItems.Add(new MenuButton(r2.X + 5, r2.Y + r2.Height - 40, r2.Width - 10, 35, "Upgrade", false, ssm));
                }
            }
            MenuItems.Add(new MenuButton(5, gd.Viewport.Height - 53, 140, 48, "Back", false, ssm));

            foreach (var b in MenuItems) b.Texture = ssm.GetSpriteSheet();
        }

        /// <summary>
        /// pos is the screen origin of map cell (0,0), and r1 and r2 are the left map panel and the
        /// right details panel; UpdateMenu sets all of them.
        /// </summary>
        private Vector2 pos;
        int engineSize;
        Rectangle r1, r2;
        MouseState mouseStateCurrent, mouseStatePrevious;
        public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            spriteBatch.Begin();

            // Background
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                gd.Viewport.Bounds, Background, Color.White);

            // Reads the cash through the vehicle stored by UpdateMenu, so Draw needs that call
            // first.
            spriteBatch.DrawString(font, "$" + drill.hud.Cash.ToString(), new Vector2(5, 5), Color.Yellow, 0f, Vector2.Zero, 1.5f,
                        SpriteEffects.None, 1f);


            // Leftside visualization
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    r1, sourceRectangleBlank, Color.White);

            // Each panel is a white rectangle with a black one drawn 2 pixels inside it, leaving a
            // white border.
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(r1.X + 2, r1.Y + 2, r1.Width - 4, r1.Height - 4), sourceRectangleBlank, Color.Black);

            // Right side details
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    r2, sourceRectangleBlank, Color.White);

            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(r2.X + 2, r2.Y + 2, r2.Width - 4, r2.Height - 4), sourceRectangleBlank, Color.Black);

            // Individual Parts
            foreach (var p in partSelections)
            {

                // Both the key and the part must match, so only the clicked area of a drill part
                // is framed. The frame is 4 pixels larger on each side and is drawn before the
                // sprite, so it shows as a border.
                if (Selection == p.Key && SelectedPart == p.Value)
                {
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(p.Key.X - 4, p.Key.Y - 4, p.Key.Width + 8, p.Key.Height + 8), sourceRectangleBlank, Color.White);
                }


                // Drill parts get no sprite here, since their click rectangles lie beside or
                // across their tile.
                if (p.Value.GetType() != typeof(DrillPart))
                    spriteBatch.Draw(p.Value.Texture, p.Key, p.Value.SourceRectangle, Color.White);
            }

            // Part Details
            var sizeofTitle = font.MeasureString("Rocket Engine");
            // This scale makes "Rocket Engine" span the details panel less 10-pixel margins; it is
            // also used for part names.
            var factor = (r2.Width - 20) / sizeofTitle.X;
            int barWidth = r2.Width - 24;
            // The bar is split into six divisions marked by five white ticks, and one level fills
            // a fifth of a division. With a 422-pixel panel the bar is 398 pixels, barDiv is 66
            // and powerUnit is 13.2, so level 7 draws round(92.4) = 92 pixels.
            int barDiv = (int)Math.Round(barWidth / 6.0f);
            float powerUnit = barDiv / 5.0f;
            if (SelectedPart != null)
            {
                if (Selection.Width == engineSize || Selection.Height == engineSize)
                {
                    spriteBatch.DrawString(font, "Rocket Engine", new Vector2(r2.X+10, r2.Y + 5), Color.Yellow, 0f, Vector2.Zero, factor,
                        SpriteEffects.None, 0f);

                    spriteBatch.DrawString(font, "Rocket Power", new Vector2(r2.X + 10, sizeofTitle.Y*3+r2.Y), Color.White);
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 10, (int)(sizeofTitle.Y*3+r2.Y+25), r2.Width-20, 14), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 12, (int)(sizeofTitle.Y * 3 + r2.Y + 27), r2.Width - 24, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.Black);
                    // Only drill parts own engine strips, so this cast holds. The bar grows by
                    // powerUnit for each engine level.
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 12, (int)(sizeofTitle.Y * 3 + r2.Y + 27), (int)Math.Round(((DrillPart)SelectedPart).EngineLevel*powerUnit ), 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.Red);
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 12+(barDiv*1), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 12 + (barDiv * 2), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 12 + (barDiv * 3), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 12 + (barDiv * 4), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                    spriteBatch.Draw(ssm.GetSpriteSheet(),
                            new Rectangle(r2.X + 12 + (barDiv * 5), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                }
                else
                {
                    // An empty slot shows its name, a prompt and a price line for each module.
                    if (SelectedPart.GetType() == typeof(BlankPart))
                    {
                        spriteBatch.DrawString(font, SelectedPart.Name, new Vector2(r2.X + 10, r2.Y + 5), Color.Yellow, 0f, Vector2.Zero, factor,
                            SpriteEffects.None, 0f);
                        spriteBatch.DrawString(font, "Install a module", new Vector2(r2.X + 10, r2.Y + 55), Color.White);
                        spriteBatch.DrawString(font, "$1000", new Vector2(r2.X + 10, r2.Y + 100), Color.White);
                        spriteBatch.DrawString(font, "$1000", new Vector2(r2.X + 10, r2.Y + 150), Color.White);
                        spriteBatch.DrawString(font, "$1000", new Vector2(r2.X + 10, r2.Y + 200), Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(font, SelectedPart.Name, new Vector2(r2.X + 10, r2.Y + 5), Color.Yellow, 0f, Vector2.Zero, factor,
                            SpriteEffects.None, 0f);
                        // Stays empty for any part type not listed, leaving the bar unlabelled.
                        string s = "";
                        if (SelectedPart.GetType() == typeof(DrillPart))
                        {
                            s = "Drill Power";
                        }
                        else if (SelectedPart.GetType() == typeof(FuelPart))
                        {
                            s = "Fuel Tank Capacity";
                        }
                        else if (SelectedPart.GetType() == typeof(CargoPart))
                        {
                            s = "Cargo Bay Capacity";
                        }

                        spriteBatch.DrawString(font, s, new Vector2(r2.X + 10, sizeofTitle.Y * 3 + r2.Y), Color.White);
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 10, (int)(sizeofTitle.Y * 3 + r2.Y + 25), r2.Width-20, 14), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 12, (int)(sizeofTitle.Y * 3 + r2.Y + 27), r2.Width-24, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.Black);
                        // The same bar as the engine's, filled from the part's own Level instead.
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 12, (int)(sizeofTitle.Y * 3 + r2.Y + 27), (int)Math.Round(SelectedPart.Level * powerUnit), 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.Red);
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 12 + (barDiv * 1), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 12 + (barDiv * 2), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 12 + (barDiv * 3), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 12 + (barDiv * 4), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                        spriteBatch.Draw(ssm.GetSpriteSheet(),
                                new Rectangle(r2.X + 12 + (barDiv * 5), (int)(sizeofTitle.Y * 3 + r2.Y + 27), 2, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
                    }

                }
            }


            // Buttons are drawn with the font passed in; any other item gets MenuTitle.
            foreach (var mi in MenuItems)
            {
                if (mi.GetType() == typeof(MenuButton))
                    mi.Draw(spriteBatch, font, gd);
                else
                    mi.Draw(spriteBatch, MenuTitle, gd);
            }

            spriteBatch.End();
        }

    }
}
