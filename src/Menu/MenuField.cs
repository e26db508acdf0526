/*
 * Makes a title pulse by nudging its scale up and down in small steps on a timer. Draw centres the
 * text horizontally on the viewport, using its own midpoint as the origin, so it scales around its
 * centre.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Menu
{
    class MenuField : MenuItem
    {
        const float TIMER = 0.05f;
        bool growing;
        /// <summary>
        /// The first step comes after 0.04 seconds rather than the full interval.
        /// </summary>
        float timer = 0.04f;
        public MenuField(int x, int y, int width, int height, string title, SpritesheetManager ssm)
            : base(x, y, width, height, title, ssm)
        { }
        public override void Update(GameTime gametime)
        {
            base.Update(gametime);
            float delta = (float)gametime.ElapsedGameTime.TotalSeconds;
            // The timer is reset rather than carried over, so each update makes at most one step,
            // however long the frame.
            timer = timer - delta;
            if (timer < 0)
            {
                if (growing)
                    Size = Size + 0.01F;
                else
                    Size = Size - 0.01F;
                // The bounds are checked after stepping, so the size goes one step past each bound
                // before turning. Because growing starts false, the size shrinks first.
                if (Size > 1.05)
                    growing = false;
                else if (Size < 1)
                    growing = true;
                timer = TIMER;
            }
        }
        public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            Vector2 measure = font.MeasureString(Title);
            spriteBatch.DrawString(font, Title, new Vector2((int)gd.Viewport.Width / 2, Rectangle.Y), Color.White, 0, new Vector2(measure.X / 2, measure.Y / 2), Size, SpriteEffects.None, 1.0F);
        }
    }
}
