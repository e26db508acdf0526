/*
 * A part type with no behaviour of its own; the upgrade menu tests for this exact type to offer
 * module installs.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using ThirdPartyNinjas.XnaUtility;

namespace Infinidrill
{
    class BlankPart : Part
    {
        public BlankPart(int partid, int x, int y, int level, Vehicle parent, Vector2 centerOffset, SpritesheetManager ssm)
            : base(partid, x, y, level, parent, centerOffset, ssm)
        {

        }
    }
}
