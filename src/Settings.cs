/*
 * Holds fixed parameters for each Lands value: start and end level, three probability figures, a
 * cargo flag, a base value and a power. The constructor fills them from one switch. The level and
 * probability values cannot change afterward, while BaseValue, Power and IsCargo have public
 * setters and callers can change them. A Lands value with no case keeps every number at zero and
 * IsCargo false; only Type is set.
 */
using Microsoft.Xna.Framework;

namespace Infinidrill
{
    public class Settings
    {
        /// <summary>
        /// These fields are written only in SetValues and are exposed through getter-only
        /// properties.
        /// </summary>
        private int _startLevel;
        private int _endLevel;
        private int _probabilityMax;
        private int _probabilityMin;
        private int _probabilityInterval;
        private Lands _type;
        /// <summary>
        /// Unlike the fields above, these three have public setters, so callers can change them
        /// after construction.
        /// </summary>
        public int BaseValue { get; set; }
        public int Power { get; set; }
        public bool IsCargo { get; set; }

        public int StartLevel
        {
            get { return _startLevel; }
        }

        public int EndLevel
        {
            get { return _endLevel; }
        }

        public int ProbabilityMax
        {
            get { return _probabilityMax; }
        }

        public int ProbabilityMin
        {
            get { return _probabilityMin; }
        }

        public int ProbabilityInterval
        {
            get { return _probabilityInterval; }
        }

        public Lands Type
        {
            get { return _type; }
        }

        public Settings(Lands land)
        {
            SetValues(land);
        }

        private void SetValues(Lands land)
        {
            // Type is assigned before the switch, so even a land that reaches the default case
            // records its type.
            _type = land;
            // Every case sets _endLevel to -1, and most cases use 400 for Power.
            switch (land)
            {
                case Lands.Dirt:
                    _startLevel = 0;
                    _endLevel = -1;
                    _probabilityMax = 100;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = false;
                    BaseValue = 0;
                    Power = 400;
                    break;
                // Grass is the only case with a start level of -1 and all three probability values
                // at 0.
                case Lands.Grass:
                    _startLevel = -1;
                    _endLevel = -1;
                    _probabilityMax = 0;
                    _probabilityMin = 0;
                    _probabilityInterval = 0;
                    IsCargo = false;
                    BaseValue = 0;
                    Power = 400;
                    break;
                // Coal's maximum and minimum probability are equal, and its interval is 1 rather
                // than the usual 10.
                case Lands.Coal:
                    _startLevel = 0;
                    _endLevel = -1;
                    _probabilityMax = 10;
                    _probabilityMin = 10;
                    _probabilityInterval = 1;
                    IsCargo = true;
                    BaseValue = 100;
                    Power = 400;
                    break;
                case Lands.Bronze:
                    _startLevel = 1;
                    _endLevel = -1;
                    _probabilityMax = 20;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = true;
                    BaseValue = 200;
                    Power = 400;
                    break;
                case Lands.Gold:
                    _startLevel = 2;
                    _endLevel = -1;
                    _probabilityMax = 40;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = true;
                    BaseValue = 400;
                    Power = 400;
                    break;
                // Stone counts as cargo but has a BaseValue of 1. Its Power of 4000 is ten times
                // the 400 used by most lands.
                case Lands.Stone:
                    _startLevel = 0;
                    _endLevel = -1;
                    _probabilityMax = 10;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = true;
                    BaseValue = 1;
                    Power = 4000;
                    break;
                case Lands.Ruby:
                    _startLevel = 3;
                    _endLevel = -1;
                    _probabilityMax = 80;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = true;
                    BaseValue = 1000;
                    Power = 400;
                    break;
                // BaseValue does not rise with StartLevel: Platinum starts at level 4 with 500,
                // below Ruby at level 3 with 1000.
                case Lands.Platinum:
                    _startLevel = 4;
                    _endLevel = -1;
                    _probabilityMax = 80;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = true;
                    BaseValue = 500;
                    Power = 400;
                    break;
                case Lands.Diamond:
                    _startLevel = 5;
                    _endLevel = -1;
                    _probabilityMax = 80;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = true;
                    BaseValue = 1000;
                    Power = 400;
                    break;
                case Lands.Emerald:
                    _startLevel = 5;
                    _endLevel = -1;
                    _probabilityMax = 80;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = true;
                    BaseValue = 2000;
                    Power = 400;
                    break;
                // Every land with IsCargo false (Dirt, Grass, Lava, YellowStone) has a BaseValue
                // of 0.
                case Lands.Lava:
                    _startLevel = 4;
                    _endLevel = -1;
                    _probabilityMax = 20;
                    _probabilityMin = 10;
                    _probabilityInterval = 10;
                    IsCargo = false;
                    BaseValue = 0;
                    Power = 400;
                    break;
                // YellowStone has the smallest probability values (2, 1, 1) and a Power of 800,
                // double the common 400.
                case Lands.YellowStone:
                    _startLevel = 5;
                    _endLevel = -1;
                    _probabilityMax = 2;
                    _probabilityMin = 1;
                    _probabilityInterval = 1;
                    IsCargo = false;
                    BaseValue = 0;
                    Power = 800;
                    break;
                // Lands values without a case leave the fields at their defaults.
                default:
                    break;
            }
        }
    }
}
