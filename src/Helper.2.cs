/*
 * Declares the shared enums that name effects, fonts, game states, vehicle parts, terrain and misc
 * sprites, plus an interface for objects with a bounding rectangle and a moved flag. Some enums
 * set explicit values, so numbering has gaps.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public interface IQuadStorable
    {
        Rectangle Rect { get; }
        bool HasMoved { get; }   
    }
    // Enumerators
    public enum Textures { explosion = 0};
    /// <summary>
    /// Values 4 and 5 are unused here, and explosion is 6.
    /// </summary>
    public enum Effects { Flame = 1, FlameSide, FlameSideLeft, explosion = 6, flame2 = 7, smoke = 8}
    public enum Fonts { box = 1, debug = 2, fps = 3, hud = 4, menuTitle = 5}
    public enum GameState { MenuMain = 1, MenuNewGame, MenuSettings, GamePlaying, GameDead, MenuOptions, MenuSell, MenuBuy, MenuUpgrade, MenuDrillShop, Loading, LoadingResume };
    /// <summary>
    /// Value 7 is skipped, since Thrust is 8, and every later member counts up from there.
    /// </summary>
    public enum Parts { Hull = 1, DrillBottom, DrillLeft, DrillRight, Fuel, Cargo, Thrust = 8, ThrustRight, ThrustLeft, DrillBottomSheet, DrillLeftSheet, DrillRightSheet,
        HullBlue, HullGreen, HullRed, HullYellow, HullPurple, HullOrange, BlankPart, 
        DrillBottomSheetRed, DrillBottomSheetBlue, DrillBottomSheetPurple, DrillBottomSheetOrange, DrillBottomSheetGreen, DrillBottomSheetYellow,
        DrillBottomBlue, DrillBottomPurple, DrillBottomOrange, DrillBottomGreen, DrillBottomYellow
    }
	public enum Lands {Dirt = 1, Coal, Bronze, Gold, Platinum, Ruby, Emerald, Diamond, Grass, Brick, Dirt2, Dirt3, Dirt4, Stone, Lava, YellowStone, Cracks1, Cracks2, Cracks3, Cracks4, Cracks5, Cracks6, GrassBlade}
    /// <summary>
    /// Names matter as well as values: HUD passes Misc.Blank through Convert.ToString and uses the
    /// resulting name as a sprite key, so renaming a member changes the lookup.
    /// </summary>
    public enum Misc {   Blank = 1,
                            bg1 , 
                            bg2 , 
                            title, 
                            hud1, 
                            WaterTransparent, 
                            bomb, 
                            Treasure}

}   
