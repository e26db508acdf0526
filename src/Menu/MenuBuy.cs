/*
 * Screen that shows the player's cash in yellow at top left over a full-screen background, with a
 * Buy button at bottom right and a Back button at bottom left. UpdateMenu stores the amount Draw
 * prints, and Submit raises Back only when Back is the selected item.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Infinidrill.Menu {
	class MenuBuy : MenuBase {
        public delegate void BuyHandler();
        public event BuyHandler Back;

        private int cash;

		public MenuBuy(SpritesheetManager ssm, SoundBank soundBank, GraphicsDevice gd)
			: base(ssm, soundBank) {
            sourceRectangleBlank = ssm.GetRectangle(Misc.Blank.ToString());

            // Buy is right-aligned with a 5-pixel margin: x is the viewport width minus 145.
            MenuItems.Add(new MenuButton(gd.Viewport.Width - 5 - 140, 428, 140, 48, "Buy",false, ssm));
            MenuItems.Add(new MenuButton(5, 428, 140, 48, "Back", false, ssm));

            foreach (MenuItem mi in MenuItems)
                mi.Texture = ssm.GetSpriteSheet();

            // Buy starts selected.
            SetSelectedMenuItem(MenuItems[0]);

            this.Name = "Buy";
        }

        public override string[] GetValues() {
            return null;
        }

        public override void Submit() {
            MenuItem item = GetSelectedMenuItem();
            if (item.Title == "Back")
                Back();
        }

        public void UpdateMenu(int cash) {
            this.cash = cash;
        }

		public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            spriteBatch.Begin();

            spriteBatch.Draw(ssm.GetSpriteSheet(),gd.Viewport.Bounds,Background,Color.White);

            spriteBatch.DrawString(font, cash.ToString(), new Vector2(5, 5), Color.Yellow,0, Vector2.Zero, 1.5f, SpriteEffects.None, 0);
            
            foreach (MenuItem item in MenuItems)
            {
                // Buttons draw with the passed font; other items use MenuTitle.
                if (item.GetType() == typeof(MenuButton))
                    item.Draw(spriteBatch, font, gd);
                else
                    item.Draw(spriteBatch, MenuTitle, gd);
            }

            spriteBatch.End();
		}
    }
}
