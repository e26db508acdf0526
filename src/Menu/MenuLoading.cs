using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Menu
{
    /// <summary>
    /// Loading screen of New Game and Resume Game: the heading and a bar filled to Percent, which
    /// the game raises while the world loads.
    /// </summary>
    class MenuLoading : MenuBase
    {
        public delegate void GenerateHandler();
        public event GenerateHandler Ready;

        private int percent;

        /// <summary>
        /// Kept within 0 to 100, so the game's steps past the end leave the bar full.
        /// </summary>
        public int Percent { get { return percent; } set { percent = MathHelper.Clamp(value, 0, 100); } }

        public MenuLoading(SpritesheetManager ssm, SoundBank soundBank, GraphicsDevice gd)
            : base(ssm, soundBank)
        {
            Name = "Loading";
        }

        /// <summary>
        /// The Value of each item. There are none, so this is an empty array, never null: null
        /// tells the Generator to resume, an array to build a new world.
        /// </summary>
        public override string[] GetValues()
        {
            return MenuItems.ConvertAll(item => item.Value).ToArray();
        }

        /// <summary>
        /// Raises Ready without a null check, so a handler must be attached first.
        /// </summary>
        public override void Submit()
        {
            Ready();
        }

        /// <summary>
        /// The screen takes no input. MenuBase's Update is skipped because its Up and Down keys
        /// index the item list, which is empty here.
        /// </summary>
        public override void Update(GameTime gameTime)
        { }

        public override void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd)
        {
            spriteBatch.Begin();

            spriteBatch.Draw(ssm.GetSpriteSheet(), gd.Viewport.Bounds, Background, Color.White);

            Vector2 measure = MenuTitle.MeasureString(Name);
            spriteBatch.DrawString(MenuTitle, Name, new Vector2((gd.Viewport.Width - measure.X) / 2, gd.Viewport.Height / 3), Color.White);

            // A white frame 2 pixels wide around a black bar, filled from the left in proportion
            // to Percent: 50 fills half of the inside.
            Rectangle bar = new Rectangle(gd.Viewport.Width / 2 - 200, gd.Viewport.Height / 2 - 15, 400, 30);
            spriteBatch.Draw(ssm.GetSpriteSheet(), bar, sourceRectangleBlank, Color.White);
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(bar.X + 2, bar.Y + 2, bar.Width - 4, bar.Height - 4), sourceRectangleBlank, Color.Black);
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle(bar.X + 2, bar.Y + 2, (bar.Width - 4) * percent / 100, bar.Height - 4), sourceRectangleBlank, new Color(243, 168, 59));

            string text = percent + "%";
            measure = font.MeasureString(text);
            spriteBatch.DrawString(font, text, new Vector2((gd.Viewport.Width - measure.X) / 2, bar.Bottom + 10), Color.White);

            spriteBatch.End();
        }
    }
}
