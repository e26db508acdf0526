/*
 * Gives a debug menu the same Init, Update and Draw entry points as the game loop. Each body is
 * empty, so calling them does nothing.
 */
using ThirdPartyNinjas.XnaUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    class DebugMenu
    {
        public void Init(ResourceManager content)
        {

        }
        public void Update(GameTime gameTime)
        {

        }
        public void Draw(GraphicsDevice graphics, SpriteBatch spriteBatch, ResourceManager content, GameTime gameTime)
        {

        }
    }
}
