using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Menu
{
    /// <summary>
    /// Sell screen: the cargo, one line per item, and the cash. Sell All is right-aligned 5 pixels
    /// from the viewport edge, and Back is at the left.
    /// </summary>
    class MenuSell : MenuBase
    {
        public delegate void SellHandler();
        public event SellHandler Back;
        public event SellHandler SellAll;

        private List<string> lines = new List<string>();
        private int cash;

        public MenuSell(SpritesheetManager ssm, SoundBank soundBank, GraphicsDevice gd)
            : base(ssm, soundBank)
        {
            // Item order matters: index 0 (Sell All) starts selected.
            MenuItems.Add(new MenuButton(gd.Viewport.Width - 5 - 140, gd.Viewport.Height - 53, 140, 48, "Sell All", false, ssm));
            MenuItems.Add(new MenuButton(5, gd.Viewport.Height - 53, 140, 48, "Back", false, ssm));

            foreach (MenuItem mi in MenuItems)
                mi.Texture = ssm.GetSpriteSheet();

            SetSelectedMenuItem(MenuItems[0]);

            Name = "Sell";
        }

        public override string[] GetValues()
        {
            // This screen has no input fields, so it returns null.
            return null;
        }

        /// <summary>
        /// Raises the event of the selected button without a null check, so both need handlers.
        /// </summary>
        public override void Submit()
        {
            MenuItem item = GetSelectedMenuItem();
            if (item.Title == "Sell All")
                SellAll();
            else if (item.Title == "Back")
                Back();
        }

        /// <summary>
        /// Copies the cargo into the lines Draw shows, with the cash, so the screen stays as it was
        /// until this is called again (the game does after Sell All).
        /// </summary>
        public void UpdateCargo(Cargo cargo, int cash)
        {
            this.cash = cash;
            lines.Clear();
            foreach (CargoItem item in cargo.cargoItems)
                lines.Add(item.Type + "  x" + item.Count + "  $" + item.Value);
        }

        public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            spriteBatch.Begin();

            spriteBatch.Draw(ssm.GetSpriteSheet(), gd.Viewport.Bounds, Background, Color.White);

            spriteBatch.DrawString(font, "$" + cash, new Vector2(5, 5), Color.Yellow, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0);

            // The lines start below the cash, one scaled line height apart.
            float y = 15 + font.LineSpacing * 1.5f;
            foreach (string line in lines)
            {
                spriteBatch.DrawString(font, line, new Vector2(25, y), Color.White, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0);
                y += font.LineSpacing * 1.5f;
            }

            // Both items are buttons, drawn with the caller's font.
            foreach (MenuItem item in MenuItems)
                item.Draw(spriteBatch, font, gd);

            spriteBatch.End();
        }
    }
}
