/*
 * Draws a frames-per-second figure on screen. Update adds up elapsed game time and, once more than
 * a second has built up, copies the number of Draw calls counted since the last rollover into
 * frameRate and restarts the count. Draw increments that count and prints the latest figure.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class FrameRateCounter : DrawableGameComponent
{
    private ContentManager content;
    private SpriteBatch spriteBatch;
    private SpriteFont spriteFont;

    private int frameRate = 0;
    private int frameCounter = 0;
    private TimeSpan elapsedTime = TimeSpan.Zero;

    public FrameRateCounter(Game game)
        : base(game)
    {
        content = new ContentManager(game.Services);
        content.RootDirectory = "Content";
    }

    protected override void LoadContent()
    {
        spriteBatch = new SpriteBatch(GraphicsDevice);
        spriteFont = content.Load<SpriteFont>(@"Fonts\hud");
    }

    protected override void UnloadContent()
    {
        content.Unload();
    }

    public override void Update(GameTime gameTime)
    {
        elapsedTime += gameTime.ElapsedGameTime;

        if (elapsedTime > TimeSpan.FromSeconds(1))
        {
            // Subtracting one second keeps the overshoot, so time past the boundary counts toward
            // the next window.
            elapsedTime -= TimeSpan.FromSeconds(1);
            frameRate = frameCounter;
            frameCounter = 0;
        }
    }

    public override void Draw(GameTime gameTime)
    {
        frameCounter++;

        string fps = string.Format("fps: {0}", frameRate);

        spriteBatch.Begin();
        // The black copy, drawn one pixel down-right and first, is a shadow under the white text.
        spriteBatch.DrawString(spriteFont, fps, new Vector2(703.0f, 33.0f), Color.Black);
        spriteBatch.DrawString(spriteFont, fps, new Vector2(702.0f, 32.0f), Color.White);
        spriteBatch.End();
    }
}
