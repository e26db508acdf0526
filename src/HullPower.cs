/*
 * Holds the hull's power as a value from 0 to 100 and draws it as a horizontal bar under a "Hull:"
 * label in the top-left area. The setter picks the bar color and clamps the value, and Draw reads
 * both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class HullPower
    {
        private SpritesheetManager ssm;
        private Color color;

        private int powerLevel;
        public int PowerLevel {
            get
            {
                return powerLevel;
            }
            set
            {
                // This is tested before clamping; the bar turns red below 20 and back to its
                // first color at 20 or more.
                if (value < 20)
                    color = Color.Red;
                else
                    color = new Color(80, 80, 855);

                // Clamped so the fill drawn from it never leaves the 100-pixel track; for example,
                // 130 stores 100 and -5 stores 0.
                powerLevel = value > 100 ? 100 : value < 0 ? 0 : value;
            }
        }
        public HullPower(SpritesheetManager ssm)
        {
            // Starts full.
            this.powerLevel = 100;
            this.ssm = ssm;

            color = new Color(80, 80, 855);
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "Hull:", new Vector2(5,65), Color.White);
            // A white 104x14 frame, then a black 100x10 track 2 pixels inside it, then a fill
            // whose width equals powerLevel, so one level is one pixel.
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(73, 70, 104, 14), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(75,72, 100, 10), ssm.GetRectangle(Misc.Blank.ToString()), Color.Black);
            
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(75, 72, powerLevel, 10), ssm.GetRectangle(Misc.Blank.ToString()), color);
            spriteBatch.End();
        }
    }
}
