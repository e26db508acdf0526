using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Menu
{
    /// <summary>
    /// Base of every menu entry. MenuBase sets Pressed, Selected and SoundPlaying from the mouse
    /// and keys, and skips items that are not Enabled.
    /// </summary>
    public class MenuItem
    {
        protected SpritesheetManager ssm;

        public string Title { get; set; }
        public Rectangle Rectangle { get; set; }
        public Texture2D Texture { get; set; }
        public Color Color { get; set; }
        public bool Pressed { get; set; }
        public bool Enabled { get; set; }
        public bool Selected { get; set; }
        public bool SoundPlaying { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// The scale passed to DrawString; MenuField pulses it.
        /// </summary>
        public float Size { get; set; }

        /// <summary>
        /// Items start enabled, so MenuBase lets a click on a field or input through.
        /// </summary>
        public MenuItem(int x, int y, int width, int height, string title, SpritesheetManager ssm)
        {
            Rectangle = new Rectangle(x, y, width, height);
            Title = title;
            this.ssm = ssm;
            Color = Color.White;
            Enabled = true;
            Size = 1;
        }

        public virtual void Update(GameTime gameTime)
        { }

        /// <summary>
        /// Shows the item as text, "Title: Value", at the top-left of its rectangle; yellow while
        /// selected, so an input shows where typed digits go.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            spriteBatch.DrawString(font, Title + ": " + Value, new Vector2(Rectangle.X, Rectangle.Y),
                Selected ? Color.Yellow : Color, 0, Vector2.Zero, Size, SpriteEffects.None, 0);
        }
    }
}
