using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    /// <summary>
    /// The fuel gauge: FuelLevel runs 0 to 100, starts full, and is also the bar's fill width in
    /// pixels. It is drawn below the Hull bar.
    /// </summary>
    public class Fuel
    {
        private SpritesheetManager ssm;

        public int FuelLevel { get; set; }

        public Fuel(SpritesheetManager ssm)
        {
            this.ssm = ssm;
            FuelLevel = 100;
        }

        /// <summary>
        /// Clamps what the drains and refills left to 0..100.
        /// </summary>
        public void Update()
        {
            FuelLevel = MathHelper.Clamp(FuelLevel, 0, 100);
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            Rectangle blank = ssm.GetRectangle(Misc.Blank.ToString());
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "Fuel:", new Vector2(5, 90), Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(73, 95, 104, 14), blank, Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(75, 97, 100, 10), blank, Color.Black);
            // Red once below 20, orange otherwise.
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(75, 97, FuelLevel, 10), blank, FuelLevel < 20 ? Color.Red : Color.Orange);
            spriteBatch.End();
        }
    }
}
