/*
 * Draws a fixed "Upgrade" label box in the top-right corner of the screen, using the shared
 * spritesheet's blank sprite tinted white for the frame and gray for the fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using ThirdPartyNinjas.XnaUtility;

namespace Infinidrill
{
    class DrillSettingsButton
    {
        private SpritesheetManager ssm;

        public DrillSettingsButton(SpritesheetManager ssm)
        {
            this.ssm = ssm;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            // The box's left edge sits 100 pixels in from the right edge. The white 102x28
            // rectangle starts 2 pixels further left, so it ends flush with the screen edge, and
            // the gray 98x24 one sits 2 pixels inside it to leave a frame.
            int w = gd.Viewport.Width - 100;

            // Begin and End are paired inside this method, so the caller must not have the batch
            // already begun.
            spriteBatch.Begin();

            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(w-2, 1, 102, 28), ssm.GetRectangle(Misc.Blank.ToString()), Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(w, 3, 98,24), ssm.GetRectangle(Misc.Blank.ToString()), Color.Gray);
            spriteBatch.DrawString(font, "Upgrade", new Vector2(w+10,3), Color.Black);
            spriteBatch.End();
        }
    }
}
