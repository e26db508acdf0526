/*
 * Shop screen where the player pages through drill layouts and buys one. Left and right key
 * releases in Update swap the previewed layout through Helper. Draw renders that layout with its
 * module and drill counts and the player's cash. Submit raises Back or BuyDrill with the current
 * layout. UpdateMenu must supply the vehicle before Draw runs, because DrawMap compares the
 * preview against the vehicle's own layout and Draw reads its cash.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Infinidrill.Menu
{
    class MenuDrillShop : MenuBase
    {
        #region Constructors

        public MenuDrillShop(SpritesheetManager ssm, SoundBank soundBank, GraphicsDevice gd)
            : base(ssm, soundBank)
        {
            // DrawMap stretches this blank sprite region into its frame and background rectangles.
            sourceRectangleBlank = ssm.GetRectangle(Misc.Blank.ToString());

            this.gd = gd;

            // The button is centred by subtracting 87, about half its 175 width, so on an 800-wide
            // viewport it spans 313 to 488.
            MenuItems.Add(new MenuButton(
                gd.Viewport.Width / 2 - 87, gd.Viewport.Height - 50, 175, 35, "Buy Drill", false, ssm
                                         ));

            MenuItems.Add(new MenuButton(
                5, gd.Viewport.Height - 53, 140, 48, "Back", false, ssm
                ));

            foreach (MenuItem menuItem in MenuItems)
                menuItem.Texture = ssm.GetSpriteSheet();

            SetSelectedMenuItem(MenuItems[0]);

            Name = "Upgrade";
        }

        #endregion

        #region Properties

        public delegate void ShopHandler();
        public event ShopHandler Back;

        /// <summary>
        /// The receiver gets the array reference the shop holds, not a copy.
        /// </summary>
        public delegate void ShopHandler2(int[,] map);
        public event ShopHandler2 BuyDrill;

        GraphicsDevice gd;

        Vehicle drill;

        /// <summary>
        /// This is the layout currently previewed, indexed as map[y, x] with rows first.
        /// </summary>
        int[,] map = Helper._1x1;

        #endregion

        #region Methods

        public override string[] GetValues()
        {
            return null;
        }

        /// <summary>
        /// The button is matched by exact title text. Back and BuyDrill need a subscriber before
        /// this runs, because they are invoked without a null check.
        /// </summary>
        public override void Submit()
        {
            MenuItem selected = GetSelectedMenuItem();

            if (selected.Title == "Back")
                Back();
            else if (selected.Title == "Buy Drill")
            {
                //transfer map
                BuyDrill(map);
            }
        }

        /// <summary>
        /// Stores the vehicle that Draw reads for cash and that DrawMap compares against.
        /// </summary>
        public void UpdateMenu(Vehicle drill, GraphicsDevice gd, bool AddedModule = true)
        {
            this.drill = drill;
        }

        KeyboardState previousKeyboardState;

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            KeyboardState state = Keyboard.GetState();
            // This acts on key release, when the key is up now but was down last Update. Holding a
            // key therefore pages only once.
            if (state.IsKeyUp(Keys.Left) && previousKeyboardState.IsKeyDown(Keys.Left))
            {
                map = Helper.GetPrevMap();
            }
            else if (state.IsKeyUp(Keys.Right) && previousKeyboardState.IsKeyDown(Keys.Right))
            {
                map = Helper.GetNextMap();
            }

            previousKeyboardState = state;
        }

        public void DrawMap(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            // Adding one to the last column and row indices gives the column and row counts.
            int width = map.GetUpperBound(1) + 1;
            int height = map.GetUpperBound(0) + 1;
            // On an 800x600 viewport, maxWidth is 508 and maxHeight is 475. For a 3x3 layout,
            // gridSize is min(169, 158) = 158, then halved to 79.
            int maxWidth = (int) (gd.Viewport.Width*0.66666f) - 25;
            int maxHeight = gd.Viewport.Height - 125;
            int gridSize = Math.Min(maxWidth/width, maxHeight/height);
            gridSize /= 2;

            // This centres the grid in the left frame, which starts at (5, 45). With the numbers
            // above, the offset is (141, 164).
            Vector2 offset = new Vector2(
                maxWidth / 2 - gridSize * width / 2 + 5,
                maxHeight / 2 - gridSize * height / 2 + 45);

            Rectangle map1frame = new Rectangle(5, 45, maxWidth, maxHeight );
            spriteBatch.Draw(ssm.GetSpriteSheet(), map1frame, sourceRectangleBlank, Color.White);
            // Each frame is a white rectangle with a black one inset by 2 pixels inside it, which
            // leaves a 2-pixel border.
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(
                map1frame.X + 2, map1frame.Y + 2, map1frame.Width - 4, map1frame.Height - 4), 
                sourceRectangleBlank, Color.Black);
            // The right frame starts 25 pixels past maxWidth and takes the rest of the width less
            // 30.
            Rectangle map2frame = new Rectangle((int) (maxWidth) + 25, 45, (gd.Viewport.Width - maxWidth) - 30, maxHeight);
            spriteBatch.Draw(ssm.GetSpriteSheet(), map2frame, sourceRectangleBlank, Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(
                map2frame.X + 2, map2frame.Y + 2, map2frame.Width - 4, map2frame.Height - 4),
                sourceRectangleBlank, Color.Black);

            int moduleTotal = 0;
            int drillTotal = 0;
            // Any differing cell or any size mismatch clears this flag, so it stays true only for
            // a layout identical to the vehicle's.
            bool purchased = true;

            for (int y = 0; y <= map.GetUpperBound(0); ++y)
                for (int x = 0; x <= map.GetUpperBound(1); ++x)
                {
                    if (map[y, x] == (int)Parts.BlankPart)
                        moduleTotal++;
                    if (map[y, x] == (int)Parts.DrillBottom || map[y, x] == (int)Parts.DrillLeft || 
                        map[y, x] == (int)Parts.DrillRight)
                        drillTotal++;
                    // Checking the dimensions first keeps drill._map indexing within bounds.
                    if (drill._map.GetUpperBound(0) == map.GetUpperBound(0) && drill._map.GetUpperBound(1) == map.GetUpperBound(1))
                    {
                        if (!(drill._map[y, x] == map[y, x]))
                        {
                            purchased = false;
                        }
                    }
                    else
                        purchased = false;
                }

            if (purchased)
            {
                // Silver replaces the black interior before the cells are drawn, so a purchased
                // layout shows on a lighter background.
                spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(
                map1frame.X + 2, map1frame.Y + 2, map1frame.Width - 4, map1frame.Height - 4),
                sourceRectangleBlank, Color.Silver);
                spriteBatch.DrawString(font, "Purchased",
                                               new Vector2(maxWidth / 2 - 70, maxHeight - 50),
                                               Color.Yellow, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0);
            }

            spriteBatch.DrawString(font, "Modules: " + moduleTotal.ToString(), 
                new Vector2(map2frame.X + 10, map2frame.Y + 20), Color.Yellow, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "Drills: " + drillTotal.ToString(),
                new Vector2(map2frame.X + 10, map2frame.Y + 60), Color.Yellow, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0);
            

            int dy; int dx; int cell;
            for (dy = 0; dy <= map.GetUpperBound(0); ++dy)
                for (dx = 0; dx <= map.GetUpperBound(1); ++dx)
                {
                    cell = map[dy, dx];

                    // A cell of 0 is empty and left undrawn. Any other value is cast to Parts, and
                    // its name selects the sprite region.
                    if (cell == 0)
                        continue;

                    spriteBatch.Draw(
                        ssm.GetSpriteSheet(),
                        new Rectangle((dx * gridSize) + (int)offset.X, dy * gridSize + (int)offset.Y, gridSize, gridSize),
                        ssm.GetRectangle(((Parts)cell).ToString()), Color.White);
                }
        }

        public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            spriteBatch.Begin();

            DrawMap(spriteBatch, font, gd);

            // Cash comes from drill, so UpdateMenu must have been called before this.
            spriteBatch.DrawString(font, drill.hud.Cash.ToString(),
                                   new Vector2(5, 5), Color.Yellow, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0);

            foreach (MenuItem menuItem in MenuItems)
            {
                // Buttons draw with the passed font, and any other item type draws with MenuTitle.
                if (menuItem.GetType() == typeof(MenuButton))
                    menuItem.Draw(spriteBatch, font, gd);
                else
                    menuItem.Draw(spriteBatch, MenuTitle, gd);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
