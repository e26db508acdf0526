namespace Infinidrill
{
    /// <summary>
    /// Fuel tank module; it holds nothing of its own, the HUD's Fuel keeps the level.
    /// </summary>
    class FuelPart : Part
    {
        public FuelPart(
            int partid, int x, int y, int level,
            Vehicle parent, Microsoft.Xna.Framework.Vector2 centerOffset,
            SpritesheetManager ssm) :
            base(partid, x, y, level, parent, centerOffset, ssm)
        {

        }
    }
}
