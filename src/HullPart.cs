/*
 * Adds a settable integer power value to the base part; all constructor arguments go straight to
 * the base.
 */
using Microsoft.Xna.Framework;
namespace Infinidrill
{
    class HullPart : Part
    {
        public int Power { get { return power; } set { power = value; } }
        int power;
        public HullPart(int partid, int x, int y, int level, Vehicle parent, Vector2 centerOffset, SpritesheetManager ssm)
            : base(partid, x, y, level, parent, centerOffset, ssm)
        { }
    }
}
