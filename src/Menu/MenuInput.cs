/*
 * A menu item that stores an initial value, empty unless given, and otherwise behaves as the base.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill.Menu
{
    class MenuInput : MenuItem
    {
        public MenuInput(int x, int y, int width, int height, string title, SpritesheetManager ssm, string value = "")
            : base(x, y, width, height, title, ssm)
        {
            Value = value;
        }
    }
}
