/*
 * Models an engine upgrade whose level is set by the caller, while power always starts at 500
 * whatever the level.
 */
namespace Infinidrill
{
    public class EnginePart
    {
        public int Power
        {
            get;
            set;
        }

        public int Level
        {
            get;
            set;
        }

        public EnginePart(int level)
        {
            Power = 500;
            Level = level;
        }
    }
}
