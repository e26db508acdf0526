// Stand-in for the outside console library's CommandConsoleBase, which cannot be had here: a
// drawable component that keeps what CommandConsole hands it (font, fade image and colour, and
// the keyboard source). Nothing in the game creates a console.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Console
{
    public class CommandConsoleBase : DrawableGameComponent
    {
        protected SpriteFont Font { get; private set; }
        public Texture2D FadeImage { get; set; }
        public Color FadeColor { get; set; }
        public IConsoleKeyboard Keyboard { get; set; }

        public CommandConsoleBase(Game game, SpriteFont font)
            : base(game)
        {
            Font = font;
        }
    }
}
