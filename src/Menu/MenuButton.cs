/*
 * Draws a clickable menu box with a border and a centred title, using a tint that depends on
 * whether the button is enabled. The fill uses the current Color, which starts as the regular
 * colour. Each rectangle is the blank sprite region stretched over the area and tinted.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Menu
{
    class MenuButton : MenuItem
    {
        public Color BorderColor { get { return borderColor; } set { borderColor = value; } }
        public Color HoverColor { get { return hoverColor; } set { hoverColor = value; } }
        public Color RegularColor { get { return regularColor; } set { regularColor = value; } }
        public bool Centered { get { return centered; } set { centered = value; } }
        Color borderColor;
        Color hoverColor;
        Color regularColor;
        bool centered;

        public MenuButton(int x, int y, int width, int height, string title, bool centered, SpritesheetManager ssm)
            : base(x, y, width, height, title, ssm)
        {
            BorderColor = Color.Black;
            HoverColor = new Color(243, 168, 59);
            RegularColor = new Color(251, 231, 203);
            // The fill starts in the regular colour; Draw always uses Color, not RegularColor.
            Color = RegularColor;
            Centered = centered;
            Enabled = true;
        }
        public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            Vector2 measure = font.MeasureString(Title);
            // Centres the text inside the box; for example, a 200-wide box with 80-wide text gives
            // an offset of 60. The offset goes negative if the text is wider than the box.
            int tmpx = (Rectangle.Width - (int)measure.X) / 2;
            int tmpy = (Rectangle.Height - (int)measure.Y) / 2;
            if (Enabled)
            {
                // The border is 3 pixels larger on each side and drawn first, so the fill drawn
                // next covers all but a 3-pixel frame.
                spriteBatch.Draw(Texture, new Rectangle(Rectangle.X - 3, Rectangle.Y - 3, Rectangle.Width + 6, Rectangle.Height + 6), ssm.GetRectangle(Misc.Blank.ToString()), BorderColor);
                spriteBatch.Draw(Texture, Rectangle, ssm.GetRectangle(Misc.Blank.ToString()), Color);
                spriteBatch.DrawString(font, Title, new Vector2(Rectangle.X + tmpx, Rectangle.Y + tmpy), Color.Black);
            }
            else
            {
                // A disabled button gets a thinner 2-pixel dark grey frame, a grey fill and grey
                // text.
                spriteBatch.Draw(Texture, new Rectangle(Rectangle.X - 2, Rectangle.Y - 2, Rectangle.Width + 4, Rectangle.Height + 4), ssm.GetRectangle(Misc.Blank.ToString()), Color.DarkGray);
                spriteBatch.Draw(Texture, Rectangle, ssm.GetRectangle(Misc.Blank.ToString()), Color.Gray);
                spriteBatch.DrawString(font, Title, new Vector2(Rectangle.X + tmpx, Rectangle.Y + tmpy), Color.DarkGray);
            }
        }
    }
}
