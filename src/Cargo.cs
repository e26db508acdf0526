using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    /// <summary>
    /// Blocks of one land type in the cargo hold, each worth Value when sold.
    /// </summary>
    public class CargoItem
    {
        public Lands Type { get; set; }
        public int Count { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// The cargo hold: up to MaxCargo blocks, grouped by type. The game sells and clears
    /// cargoItems; the bar below the Fuel bar shows how full it is.
    /// </summary>
    public class Cargo
    {
        private SpritesheetManager ssm;
        private int count;

        public List<CargoItem> cargoItems = new List<CargoItem>();
        public int MaxCargo { get; set; }

        public Cargo(SpritesheetManager ssm, GraphicsDevice gd)
        {
            this.ssm = ssm;
        }

        /// <summary>
        /// Adds one block of type unless the hold is full. Its value is the type's BaseValue from
        /// Helper.settings, which the Generator fills.
        /// </summary>
        public void AddCargoItem(SpritesheetManager ssm, Lands type)
        {
            if (cargoItems.Sum(i => i.Count) >= MaxCargo)
                return;
            CargoItem item = cargoItems.Find(i => i.Type == type);
            if (item == null)
                cargoItems.Add(new CargoItem { Type = type, Count = 1, Value = Helper.settings[type].BaseValue });
            else
                item.Count++;
        }

        /// <summary>
        /// Recounts the hold each frame, since the game clears cargoItems when it sells.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            count = cargoItems.Sum(i => i.Count);
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            Rectangle blank = ssm.GetRectangle(Misc.Blank.ToString());
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "Cargo:", new Vector2(5, 115), Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(73, 120, 104, 14), blank, Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(75, 122, 100, 10), blank, Color.Black);
            if (MaxCargo > 0)
                spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(75, 122, 100 * count / MaxCargo, 10), blank, count >= MaxCargo ? Color.Red : Color.Green);
            spriteBatch.DrawString(font, count + "/" + MaxCargo, new Vector2(185, 115), Color.White);
            spriteBatch.End();
        }
    }
}
