/*
 * Extends Part with counts of cargo space used and total space, as plain read-write properties
 * with no check between them; the constructor passes all its arguments to Part.
 */
namespace Infinidrill
{
    class CargoPart : Part
    {
        int spaceUsed, totalSpace;

        public int SpaceUsed
        {
            get { return spaceUsed; }
            set { spaceUsed = value; }
        }

        public int TotalSpace
        {
            get { return totalSpace; }
            set { totalSpace = value; }
        }

        public CargoPart(
            int partid, int x, int y, int level, 
            Vehicle parent, Microsoft.Xna.Framework.Vector2 centerOffset, 
            SpritesheetManager ssm) : 
            base(partid, x, y, level, parent, centerOffset, ssm)
        {

        }
    }
}
