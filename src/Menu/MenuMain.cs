/*
 * Main menu of four stacked buttons that pass the player's choice out through events. The
 * constructor disables Resume Game when no file exists at Helper.LEVELS_DIR plus Helper.MapFile.
 * Draw adds the title image over what the base menu draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Menu
{
    class MenuMain : MenuBase
    {
        #region Construction

        public MenuMain(SpritesheetManager ssm, Microsoft.Xna.Framework.Audio.SoundBank soundBank, GraphicsDevice gd)
            : base(ssm, soundBank)
        {
            sourceRectangleBlank = ssm.GetRectangle(Misc.Blank.ToString());

            Background = ssm.GetRectangle(Misc.bg2.ToString());

            // Each button is 300 wide and centred by subtracting 150. The buttons are stacked 45
            // pixels apart, starting at y 240.
            MenuItems.Add(new MenuButton(
                gd.Viewport.Width / 2 - 150, 240, 300, 28, "Resume Game", true, ssm
                ));

            MenuItems.Add(new MenuButton(
                gd.Viewport.Width / 2 - 150, 285, 300, 28, "New Game", true, ssm
                ));

            MenuItems.Add(new MenuButton(
                gd.Viewport.Width / 2 - 150, 330, 300, 28, "Options", true, ssm
                ));

            MenuItems.Add(new MenuButton(
                gd.Viewport.Width / 2 - 150, 375, 300, 28, "Exit", true, ssm
                ));

            string path = Helper.LEVELS_DIR + Helper.MapFile;
            if (!System.IO.File.Exists(path))
                MenuItems[0].Enabled = false;

            foreach (MenuItem menuItem in MenuItems)
                menuItem.Texture = ssm.GetSpriteSheet();

            SetSelectedMenuItem(MenuItems[0]);

            Name = "Main Menu";
        }

        #endregion

        #region Properties

        public delegate void NewGameHandler();
        public event NewGameHandler NewGame;
        public event NewGameHandler ResumeGame;
        public event NewGameHandler Options;
        public event NewGameHandler Exit;

        #endregion

        #region Methods

        public override string[] GetValues()
        {
            return null;
        }

        /// <summary>
        /// The choice is dispatched by exact title text. Each event needs a subscriber before this
        /// runs, since it is invoked without a null check.
        /// </summary>
        public override void Submit()
        {
            MenuItem selected = GetSelectedMenuItem();

            if (selected.Title == "New Game")
                NewGame();
            else if (selected.Title == "Resume Game")
                ResumeGame();
            else if (selected.Title == "Options")
                Options();
            else if (selected.Title == "Exit")
                Exit();
        }

        public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            // The base menu draws first, so the title, drawn in its own Begin/End batch, appears
            // on top.
            base.Draw(spriteBatch, font, gd);

            spriteBatch.Begin();
            // The 640x82 title is centred by placing its left edge 320 pixels left of the viewport
            // midpoint.
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                new Rectangle(gd.Viewport.Width / 2 - 320, 100, 640, 82),
                ssm.GetRectangle(Misc.title.ToString()), Color.White);
            spriteBatch.End();
        }

        #endregion
    }
}
