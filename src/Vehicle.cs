/*
 * Models the player's drilling vehicle. A grid of part type codes, with per-cell upgrade and
 * engine levels, is loaded from or saved to a compressed text file and turned into part objects
 * grouped by kind. Those parts are then moved, collided and drawn each frame. The arrays _map,
 * _level and _engineLevel are the persistent state. ChangeMap and AddModule save them, read them
 * back and rebuild the part lists, while UpgradePart only saves. Update turns keys and mouse into
 * thrust, drilling and grenades against the Generator's land tree, then applies friction, speed
 * limits and gravity and resolves vertical then horizontal collisions. Draw renders the parts in
 * one camera-transformed batch and then each drill's effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Text;

namespace Infinidrill
{
    /// <summary>
    /// Several members read the first drill of each side group ([0]). A layout must therefore
    /// contain at least one bottom, left and right drill, or the list indexer throws.
    /// </summary>
    public class Vehicle
    {
        /// <summary>
        /// Relative directory holding the layout file named ship; WriteMapToFile creates it when
        /// absent.
        /// </summary>
        private const string LEVELS_DIR = "Content/Levels/";

        public delegate void VehicleHandler();

        public HUD hud;
        SpritesheetManager ssm;
        GraphicsDevice gd;
        SpriteBatch _spriteBatch;
        public Vector2 Position = new Vector2(-Helper.LAND_SIZE / 2, 0);
        private Vector2 _prevPos = Vector2.Zero;

        KeyboardState prevKbState;

        Vector2 _velocity = Vector2.Zero;
        /// <summary>
        /// Downward acceleration in position units per second squared. Only the Y component is
        /// used, and only while the vehicle is not grounded.
        /// </summary>
        Vector2 _gravity = new Vector2(0, 1400);
        /// <summary>
        /// X speed and upward Y speed are clamped to plus or minus this; downward Y speed uses
        /// _maxFallVelocity instead.
        /// </summary>
        float _maxVelocity = 1500;
        float _maxFallVelocity = 3000;
        /// <summary>
        /// Thrust added to velocity per second while a direction key is held.
        /// </summary>
        float _speed = 3000;
        /// <summary>
        /// Speed removed per second from X velocity while grounded.
        /// </summary>
        float _friction = 1600;
        float _maxGroundedSpeed = 1000;
        /// <summary>
        /// Digging down only starts when the absolute X velocity is at or below this, i.e. the
        /// vehicle is practically stopped.
        /// </summary>
        float _minGroundedSpeed = 2;

        /// <summary>
        /// _width counts grid columns and _height counts rows. CreateParts sets both, and they
        /// scale DRILL_SIZE into the vehicle's bounds.
        /// </summary>
        int _width;
        int _height;

        /// <summary>
        /// Collision result shared between HandleCollisions and Update. It is 0 after the per-frame
        /// reset. It is 1 when a collision pushed the vehicle up and a bottom drill has solid land
        /// below it. It is 2 when pushed up but no bottom drill found land below.
        /// </summary>
        int ident;

        /// <summary>
        /// Three parallel grids indexed [row, column]. They hold the part type code (0 empty, 2/3/4
        /// bottom/left/right drill, 5 fuel, 6 cargo, 20 blank, any other code hull), the part level
        /// and the drill engine level.
        /// </summary>
        public int[,] _map;
        public int[,] _level;
        public int[,] _engineLevel;

        SoundBank soundBank;
        /// <summary>
        /// Continuous drilling sound; its Pitch variable rises while drilling and sinks otherwise.
        /// </summary>
        Cue cue;

        MouseState prevMouseState;
        /// <summary>
        /// Seconds the right mouse button has been held, used as grenade throw strength.
        /// </summary>
        float timer = 0;

        private ContentManager content;
        /// <summary>
        /// Rocket loop that keeps playing. Thrust is expressed through its Volume variable, which
        /// Update zeroes each frame before the thrust branches.
        /// </summary>
        private Cue rocketCue;


        /// <summary>
        /// Every part built by CreateParts in grid order. The typed lists below hold the same
        /// objects split by kind.
        /// </summary>
        public List<Part> AllParts { get; set; }

        List<DrillPart> _bottomDrills = new List<DrillPart>();
        List<DrillPart> _leftDrills = new List<DrillPart>();
        List<DrillPart> _rightDrills = new List<DrillPart>();
        List<HullPart> _hulls = new List<HullPart>();
        List<CargoPart> _cargos = new List<CargoPart>();
        List<FuelPart> _fuels = new List<FuelPart>();
        List<BlankPart> _blanks = new List<BlankPart>();

        public int CurrentMap = 1;


        public enum Direction
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Raised when the left button goes down over the vehicle's bounds; Update checks for
        /// subscribers first.
        /// </summary>
        public event VehicleHandler MenuSell;

        public Vector2 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        /// <summary>
        /// Collision bounds: the full grid box centred on Position, trimmed to the drills. The left
        /// edge moves to the first left drill's X, and width and height lose however much the first
        /// left, right and bottom drills fall short of DRILL_SIZE. For example, a right drill 10
        /// units narrower than a cell makes the box 10 units narrower. It is recomputed on every
        /// read, so read it again after Position or parts move.
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                Rectangle rectangle = new Rectangle((int)Position.X - Helper.DRILL_SIZE * _width / 2, (int)Position.Y - Helper.DRILL_SIZE * _height / 2, (int)Helper.DRILL_SIZE * _width, (int)Helper.DRILL_SIZE * _height);
                // Subtracting the gap sets X to the first left drill's X.
                rectangle.X -= (rectangle.X - _leftDrills[0].Rectangle.X);
                rectangle.Width -= (Helper.DRILL_SIZE - _leftDrills[0].Rectangle.Width);
                rectangle.Width -= (Helper.DRILL_SIZE - _rightDrills[0].Rectangle.Width);
                rectangle.Height -= Helper.DRILL_SIZE - _bottomDrills[0].Rectangle.Height;
                return rectangle;
            }
        }

        /// <summary>
        /// Live explosives; Update advances each one and removes it once it explodes.
        /// </summary>
        List<Grenade> Grenades = new List<Grenade>();
        List<StickyBomb> StickyBombs = new List<StickyBomb>();

        /// <summary>
        /// Countdown in seconds to the next fuel drain. Each time it passes zero it is reset to 3
        /// and the HUD drains 2 fuel.
        /// </summary>
        float fuelTick = 3; //3 seconds

        /// <summary>
        /// While set, gravity is skipped and friction applies to X speed.
        /// </summary>
        public bool Grounded { get; set; }
        public bool Flying { get; set; }
        public bool Drilling { get; set; }
        /// <summary>
        /// Marks that the current stay in water has already been handled, so the splash sound plays
        /// once per entry.
        /// </summary>
        bool waterEntered { get; set; }
        public bool InWater { get; set; }



        /// <summary>
        /// The layout is loaded and the parts built before any audio starts. Both cues start
        /// playing at once. The drill cue starts at pitch -8, the resting value Update lowers it
        /// back toward. The rocket cue starts silent until thrust raises its volume.
        /// </summary>
        public Vehicle(GraphicsDevice gd, SpritesheetManager ssm, SoundBank soundBank, ContentManager content)
        {
            this.content = content;
            this.gd = gd;
            this.soundBank = soundBank;

            _spriteBatch = new SpriteBatch(gd);
            this.ssm = ssm;

            hud = new HUD(ssm, gd);
            AllParts = new List<Part>();

            LoadMapFromFile();
            CreateParts();

            cue = soundBank.GetCue("drill2");
            cue.SetVariable("Pitch", -8);
            cue.Play();

            rocketCue = soundBank.GetCue("rocket");
            rocketCue.SetVariable("Volume", 0);
            rocketCue.SetVariable("Pitch", 0);
            rocketCue.Play();


        }
        

        /// <summary>
        /// Rebuilds every part list from the grids. The outer index x walks rows and y walks
        /// columns, so a part's horizontal offset from the vehicle centre comes from y and its
        /// vertical offset from x, in cell units. Both branches for an axis reduce to index minus
        /// centre plus 0.5, and odd sizes subtract another 0.5. With 2 columns the centre is 1,
        /// giving -0.5 and 0.5. With 3 columns the centre is also 1, giving -1, 0 and 1.
        /// </summary>
        void CreateParts()
        {
            _width = _map.GetUpperBound(1) + 1;
            _height = _map.GetUpperBound(0) + 1;
            // CurrentMap ends up equal to the row count.
            CurrentMap = _height;
            
            // Clearing first matters because AddModule and ChangeMap call this again on an
            // existing vehicle.
            _hulls.Clear();
            _bottomDrills.Clear();
            _leftDrills.Clear();
            _rightDrills.Clear();
            _fuels.Clear();
            _cargos.Clear();
            _blanks.Clear();
            AllParts.Clear();

            // Integer division: a width of 3 gives a centre of 1, not 1.5, which the odd-size
            // correction below makes up for.
            Vector2 center = new Vector2(_width / 2,_height / 2);

            for (int x = 0; x <= _map.GetUpperBound(0); x++)
            {
                for (int y = 0; y <= _map.GetUpperBound(1); y++)
                {
                    int type = _map[x, y];
                    int level = _level[x, y];
                    int engineLevel = _engineLevel[x, y];

                    if (type == 0)
                    {
                        continue;
                    }

                    Vector2 part_position;
                    float rectX = 0;
                    float rectY = 0;

                    if (y < center.X)
                    {
                        rectX = (center.X - y);
                        rectX *= -1;
                        rectX += 0.5f;
                    }
                    if (x < center.Y)
                    {
                        rectY = (center.Y - x);
                        rectY *= -1;
                        rectY += 0.5f;
                    }
                    if (x >= center.Y)
                    {
                        rectY = x + 1 - center.Y;
                        rectY -= 0.5f;
                    }
                    if (y >= center.X)
                    {
                        rectX = y + 1 - center.X;
                        rectX -= 0.5f;
                    }
                    // Without this, a 3-wide grid would get offsets -0.5, 0.5 and 1.5 instead of
                    // centring the middle column at 0.
                    if (_width % 2 != 0)
                        rectX -= 0.5f;
                    if (_height % 2 != 0)
                        rectY -= 0.5f;

                    part_position = new Vector2(rectX, rectY);
                    
                    // The type code picks the part class and list; empty cells were skipped above.
                    if (type == 20)
                    {
                        BlankPart part = new BlankPart(type, x, y, level, this, part_position, ssm);
                        _blanks.Add(part);
                        AllParts.Add(part);
                    }
                    else if (type == 2)
                    {
                        DrillPart part = new DrillPart(type, x, y, level, engineLevel, this, part_position, Parts.DrillBottom, ssm);
                        _bottomDrills.Add(part);
                        AllParts.Add(part);
                    }
                    else if (type == 3)
                    {
                        DrillPart part = new DrillPart(type, x, y, level, engineLevel, this, part_position, Parts.DrillLeft, ssm);
                        _leftDrills.Add(part);
                        AllParts.Add(part);
                    }
                    else if (type == 4)
                    {
                        DrillPart part = new DrillPart(type, x, y, level, engineLevel, this, part_position, Parts.DrillRight, ssm);
                        _rightDrills.Add(part);
                        AllParts.Add(part);
                    }
                    else if (type == 5)
                    {
                        FuelPart part = new FuelPart(type, x, y, level, this, part_position, ssm);
                        _fuels.Add(part);
                        AllParts.Add(part);
                    }
                    else if (type == 6)
                    {
                        CargoPart part = new CargoPart(type, x, y, level, this, part_position, ssm);
                        _cargos.Add(part);
                        AllParts.Add(part);
                    }
                    else
                    {
                        HullPart part = new HullPart(type, x, y, level, this, part_position, ssm);
                        _hulls.Add(part);
                        AllParts.Add(part);
                    }
                }
            }
        }

        /// <summary>
        /// Serialises the grids as comma-separated text. A header of width, height and 0 comes
        /// first, then one type,level,engineLevel triple per cell in row-major order, with every
        /// value followed by a comma. For a grid of 1 row and 2 columns the text is 2,1,0, followed
        /// by two triples. Generator.SaveCompressedFile writes the result to the fixed ship path.
        /// </summary>
        private void WriteMapToFile()
        {
            string MapName = "ship";
            string MapPath = LEVELS_DIR + MapName;


            StringBuilder newMap = new StringBuilder();
            if (!Directory.Exists(LEVELS_DIR))
                Directory.CreateDirectory(LEVELS_DIR); //Creates a directory called .../Levels to write the maps to if it doesn't exist.

            int h = _map.GetUpperBound(0) + 1;
            int w = _map.GetUpperBound(1) + 1;

            newMap.Append(w.ToString() + "," + h.ToString() + "," + 0.ToString() + ",");

            for (int x = 0; x <= _map.GetUpperBound(0); x++)
            {
                for (int y = 0; y <= _map.GetUpperBound(1); y++)
                {
                    newMap.Append(_map[x, y].ToString() + "," + _level[x, y].ToString() + "," + _engineLevel[x, y].ToString() + ",");
                }
            }
            Generator.SaveCompressedFile(MapPath, newMap.ToString());
        }

        /// <summary>
        /// Parses the format WriteMapToFile produces. The trailing comma leaves an empty last
        /// element, which the loop never reaches because it runs only while i is below the last
        /// index. Index 0 reads the header and allocates the grids, skipping the header's third
        /// value. The triple at i fills cell (i - 3) / 3, so with width 2 the triple at i = 9 is
        /// cell 2: row 1, column 0. A malformed number makes Convert.ToInt32 throw. Without the
        /// file, the Helper._1x2 layout is used with all levels 0. CreateParts must run afterwards
        /// for the parts to reflect the grids.
        /// </summary>
        public void LoadMapFromFile()
        {
            string MapName = "ship";
            string MapPath = LEVELS_DIR + MapName;

            if (File.Exists(MapPath))
            {
                string loadedMap = Generator.LoadCompressedFile(MapPath);
                
                string[] map = loadedMap.Split(new char[] {','});

                int height = 0;
                int width = 0;

                for (int i = 0; i < map.GetUpperBound(0); i += 3)
                {
                    if(i == 0)
                    {
                        width = Convert.ToInt32(map[i]);
                        height = Convert.ToInt32(map[i+1]);
                        _map = new int[height, width];
                        _level = new int[height, width];
                        _engineLevel = new int[height, width];
                    }
                    else
                    {
                        int type = Convert.ToInt32(map[i]);
                        int level = Convert.ToInt32(map[i + 1]);
                        int engineLevel = Convert.ToInt32(map[i + 2]);
                        _map[(i - 3) / 3 / width, (i - 3) / 3 % width] = type;
                        _level[(i - 3) / 3 / width, (i - 3) / 3 % width] = level;
                        _engineLevel[(i - 3) / 3 / width, (i - 3) / 3 % width] = engineLevel;
                    }
                }

            }
            else
            {
                _map = Helper._1x2;
                _level = new int[_map.GetUpperBound(0) + 1, _map.GetUpperBound(1) + 1];
                _engineLevel = new int[_map.GetUpperBound(0) + 1, _map.GetUpperBound(1) + 1];
                for (int x = 0; x <= _level.GetUpperBound(0); x++)
                {
                    for (int y = 0; y <= _level.GetUpperBound(1); y++)
                    {
                        _level[x, y] = 0;
                        _engineLevel[x, y] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Raises a part's level, or its drill engine level when engine is true, in both the grid
        /// and the part object so the two agree, then saves. With engine true the part must be a
        /// DrillPart, or the cast throws. Parts are not rebuilt.
        /// </summary>
        public void UpgradePart(Part part, bool engine)
        {
            if (!engine)
            {
                _level[part.X, part.Y]++;
                part.Level++;
            }
            else
            {
                _engineLevel[part.X, part.Y]++;
                ((DrillPart)part).EngineLevel++;
            }
            WriteMapToFile();
        }

        /// <summary>
        /// Replaces the whole layout and resets every level and engine level to 0. It then saves,
        /// reloads from the file and rebuilds the parts, so the live grids end up as the freshly
        /// parsed ones.
        /// </summary>
        public void ChangeMap(int[,] map)
        {
            _map = map;
            _level = new int[_map.GetUpperBound(0) + 1, _map.GetUpperBound(1) + 1];
            _engineLevel = new int[_map.GetUpperBound(0) + 1, _map.GetUpperBound(1) + 1];
            for (int x = 0; x <= _level.GetUpperBound(0); x++)
            {
                for (int y = 0; y <= _level.GetUpperBound(1); y++)
                {
                    _level[x, y] = 0;
                    _engineLevel[x, y] = 0;
                }
            }
            WriteMapToFile();
            LoadMapFromFile();
            CreateParts();
        }

        /// <summary>
        /// Writes the module type into the grid cell the given part occupies, keeping that cell's
        /// levels. It then saves, reloads and rebuilds, which replaces every part object, so part
        /// references held elsewhere no longer belong to AllParts.
        /// </summary>
        public void AddModule(Part part, Parts type)
        {
            string MapName = "ship";
            string MapPath = LEVELS_DIR + MapName;

            StringBuilder newMap = new StringBuilder();

            _map[part.X, part.Y] = (int)type;

            WriteMapToFile();
            LoadMapFromFile();
            CreateParts();
        }

        private bool MenuShown = false;

        /// <summary>
        /// Pushes the vehicle out of each overlapping collidable land tile along one axis and
        /// reports whether it ends up resting on land. Non-collidable tiles only set InWater, and
        /// the last one seen decides it. If none overlap, InWater keeps its old value. Part
        /// positions and bounds are refreshed after each push, so later tiles are tested against
        /// the moved box.
        /// </summary>
        bool HandleCollisions(Vehicle.Direction direction, Generator generator)
        {
            bool result = false;

            var bounds = Rectangle;

            List<Land> lands = generator.LandTree.GetObjects(bounds);

            foreach (Land land in lands)
            {
                if (!land.Collidable)
                {
                    if (land.Liquid > .7f) {
                        InWater = true;
                    }
                    else {
                        InWater = false;
                    }
                }
                else
                {
                    Vector2 depth;
                    if (TileIntersectsPlayer(bounds, land.Rectangle, direction, out depth))
                    {
                        if (System.Math.Abs(depth.X) < 40) //Prevents crazy hit box glitches.
                            Position += depth;
                        // Negative Y depth means the vehicle was pushed upward, i.e. it came down
                        // onto the tile.
                        if (depth.Y < 0)
                        {
                            ident = 1;
                        }
                        UpdatePartPositions();
                        bounds = Rectangle;
                        result = true;
                    }
                    // After an upward push, a 2x2 probe just below the middle of each bottom drill
                    // settles the outcome. The first drill whose first object under the probe is
                    // collidable gives ident 1 and true. If no drill finds one, ident becomes 2
                    // and the result false, so landing on a ledge that misses every drill is not
                    // counted as ground.
                    if (result && ident == 1)
                    {
                        result = false;
                        
                        for (int j = 0; j < _bottomDrills.Count; j++)
                        {
                            Rectangle ray = new Rectangle((int)(_bottomDrills[j].Rectangle.X + _bottomDrills[j].Rectangle.Width / 2), (int)(_bottomDrills[j].Rectangle.Y + _bottomDrills[j].Rectangle.Height + 1), 2, 2);
                            List<Land> testLand = generator.LandTree.GetObjects(ray);
                            if (testLand.Count == 0 || testLand[0].Collidable == false)
                            {
                                ident = 2;
                            }
                            else
                            {
                                ident = 1;
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Measures overlap on the requested axis only, through Helper. Any non-zero depth counts
        /// as an intersection, and HandleCollisions adds it to Position.
        /// </summary>
        bool TileIntersectsPlayer(Rectangle player, Rectangle block, Direction direction, out Vector2 depth)
        {

            depth = direction == Direction.Vertical ? new Vector2(0, Helper.GetVerticalIntersectionDepth(player, block)) : new Vector2(Helper.GetHorizontalIntersectionDepth(player, block), 0);
            return (depth.Y != 0 || depth.X != 0);

        }

        /// <summary>
        /// Runs after Position changes. Rectangle reads the drills' rectangles, so HandleCollisions
        /// calls this before recomputing bounds.
        /// </summary>
        void UpdatePartPositions()
        {
            foreach (DrillPart e in _bottomDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.UpdatePosition();
            }
            foreach (DrillPart e in _leftDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.UpdatePosition();
            }
            foreach (DrillPart e in _rightDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.UpdatePosition();
            }
            foreach (HullPart e in _hulls)
                e.UpdatePosition();
            foreach (CargoPart e in _cargos)
                e.UpdatePosition();
            foreach (FuelPart e in _fuels)
                e.UpdatePosition();
        }

        /// <summary>
        /// Used at the end of Update to reposition bottom drills after the horizontal move.
        /// </summary>
        void UpdateBottomDrillPositions()
        {
            foreach (DrillPart e in _bottomDrills)
            {
                e.UpdatePosition();
            }
        }

        /// <summary>
        /// Maps a drill kind to its group; Parts values other than the three drill kinds do
        /// nothing.
        /// </summary>
        void SetDrillMode(Parts DrillType)
        {
            if (DrillType == Parts.DrillLeft)
            {
                SetDrillMode(_leftDrills);
            }
            else if (DrillType == Parts.DrillRight)
            {
                SetDrillMode(_rightDrills);
            }
            else if (DrillType == Parts.DrillBottom)
            {
                SetDrillMode(_bottomDrills);
            }
        }

        void SetDrillMode(List<DrillPart> drills)
        {
            foreach (DrillPart drill in drills)
            {
                drill.SetDrillMode();
            }
        }

        /// <summary>
        /// Same dispatch as SetDrillMode, switching the chosen group to boost mode.
        /// </summary>
        void SetBoostMode(Parts DrillType)
        {
            if (DrillType == Parts.DrillLeft)
            {
                SetBoostMode(_leftDrills);
            }
            else if (DrillType == Parts.DrillRight)
            {
                SetBoostMode(_rightDrills);
            }
            else if (DrillType == Parts.DrillBottom)
            {
                SetBoostMode(_bottomDrills);
            }
        }
        
        void SetBoostMode(List<DrillPart> drills)
        {
            foreach (DrillPart drill in drills)
            {
                drill.SetBoostMode();
            }
        }

        /// <summary>
        /// Same dispatch, setting whether the chosen group animates.
        /// </summary>
        void AnimateDrill(Parts DrillType, bool IsAnimated)
        {
            if (DrillType == Parts.DrillLeft)
            {
                AnimateDrill(_leftDrills, IsAnimated);
            }
            else if (DrillType == Parts.DrillRight)
            {
                AnimateDrill(_rightDrills, IsAnimated);
            }
            else if (DrillType == Parts.DrillBottom)
            {
                AnimateDrill(_bottomDrills, IsAnimated);
            }
        }

        void AnimateDrill(List<DrillPart> drills, bool IsAnimated)
        {
            foreach (DrillPart drill in drills)
            {
                drill.Animate = IsAnimated;
            }
        }

        /// <summary>
        /// Update calls this first each frame and the thrust branches turn flames back on, so
        /// flames show only on frames where a key drives that group.
        /// </summary>
        void ClearFlames()
        {
            foreach (DrillPart drill in _bottomDrills)
                drill.DrawFlame = false;
            foreach (DrillPart drill in _rightDrills)
                drill.DrawFlame = false;
            foreach (DrillPart drill in _leftDrills)
                drill.DrawFlame = false;
        }


        /// <summary>
        /// Runs one frame in a fixed order. Mouse actions come first, then fuel, keyboard thrust
        /// and digging, the drill sound, friction and limits, water caps, the vertical move and
        /// collision, and the horizontal move and collision. Drill mode changes follow, and the
        /// frame ends with parts, effects, lighting, the HUD, explosives and pickups. Drilling,
        /// Grounded and ident carry results between these stages, so reordering them changes
        /// behaviour.
        /// </summary>
        public void Update(GameTime gameTime, Generator generator, Camera2D camera)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            KeyboardState state = Keyboard.GetState();
            var mouseState = Mouse.GetState();
            Drilling = false; //Assume we are not drilling.

            ClearFlames();

            // Acts on the left button state saved last frame, so a click takes effect one frame
            // late. The cursor is moved into world space with the inverse camera transform. Any
            // collidable land under it is deleted for as long as the button is held.
            if (prevMouseState.LeftButton == ButtonState.Pressed)
            {
                var pos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);

                pos = Vector2.Transform(pos, Matrix.Invert(camera.GetTransformation()));

                var rect = new Rectangle((int)pos.X, (int)pos.Y, 1, 1);

                // Only the first frame of a press on the drill opens the sell screen; MenuShown
                // stays set until the button is up.
                if (!MenuShown && rect.Intersects(Rectangle) && MenuSell != null)
                    MenuSell();
                MenuShown = true;

                List<Land> l = generator.LandTree.GetObjects(rect);

                foreach (Land land in l)
                {
                    if (land.Collidable)
                        generator.DeleteBlock(land.Chunk, land, true, true);
                }
            }
            else MenuShown = false;

            // The timer restarts on press and accumulates while the button is held; release throws
            // a grenade.
            if (mouseState.RightButton == ButtonState.Pressed && prevMouseState.RightButton == ButtonState.Released)
            {
                timer = 0;
            }
            if (mouseState.RightButton == ButtonState.Pressed)
            {
                timer += deltaTime;
            }
            if (prevMouseState.RightButton == ButtonState.Pressed && mouseState.RightButton == ButtonState.Released)
            {
                var pos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);

                pos = Vector2.Transform(pos, Matrix.Invert(camera.GetTransformation()));

                var rect = new Rectangle((int)pos.X, (int)pos.Y, 1, 1);

                // Aims from the vehicle toward the cursor at length 600, then scales by twice the
                // held time, capped at 1 second. Half a second gives a speed of 600; a second or
                // more gives 1200.
                Vector2 velocity = new Vector2(rect.X, rect.Y) - Position;
                velocity.Normalize();
                velocity *= 600;
                if (timer > 1)
                {
                    timer = 1;
                }
                velocity = velocity * timer * 2;
                Grenades.Add(new Grenade(Position, velocity, ssm, 4f));
                soundBank.PlayCue("grenadelaunch");
            }

            // Drill animation stays off unless a drill touches land later this frame.
            AnimateDrill(Parts.DrillBottom, false);
            AnimateDrill(Parts.DrillRight, false);
            AnimateDrill(Parts.DrillLeft, false);

            // At 60 frames per second the countdown passes zero about every 180 frames.
            fuelTick -= deltaTime;
            if (fuelTick < 0)
            {
                fuelTick = 3;
                hud.DrainFuel(2);
            }


            // Each axis becomes -1, 0 or 1; when opposite keys are both held, left and up take
            // priority.
            int horzinput = (state.IsKeyDown(Keys.Left) || state.IsKeyDown(Keys.A)) ? -1 : ((state.IsKeyDown(Keys.Right) || state.IsKeyDown(Keys.D)) ? 1 : 0);
            int vertinput = (state.IsKeyDown(Keys.Up) || state.IsKeyDown(Keys.W)) ? -1 : ((state.IsKeyDown(Keys.Down) || state.IsKeyDown(Keys.S)) ? 1 : 0);

            // Silent unless a thrust branch below raises it to 96.
            rocketCue.SetVariable("Volume", 0);

            // Moving left fires the right drills as thrusters. The left drills dig only when
            // grounded and the left group is not switching modes, with the first drill's flags
            // standing for the whole group.
            if (horzinput != 0)
                if (horzinput == -1)
                {
                    SetBoostMode(Parts.DrillRight);
                    rocketCue.SetVariable("Volume", 96);
                    foreach (DrillPart e in _rightDrills)
                    {
                        DrillPart drillPart = (DrillPart)e;
                        drillPart.DrawFlame = true;
                    }
                    _velocity.X -= _speed * deltaTime;
                    if (Grounded == true && _leftDrills[0].ToDrillMode == false && _leftDrills[0].ToBoostMode == false)
                    {
                        foreach (DrillPart e in _leftDrills)
                        {
                            DrillPart drill = e;
                            // A 2x2 probe placed 2 units beyond the drill's left side, at the
                            // drill's Y.
                            var bounds2 = new Rectangle((int)(drill.Position.X - Helper.DRILL_SIZE / 2 - 2), (int)drill.Position.Y, 2, 2);
                            List<Land> lands = generator.LandTree.GetObjects(bounds2);
                            foreach (Land land in lands)
                            {
                                if (!land.Collidable)
                                    continue;
                                // Each contact raises the drill sound's pitch by 0.3; it sinks by
                                // 0.5 per frame once drilling stops.
                                cue.SetVariable("Pitch", cue.GetVariable("Pitch") + 0.3f);
                                cue.SetVariable("Volume", 85);
                                AnimateDrill(Parts.DrillLeft, true);

                                generator.CreateLandParticles(land, Generator.Side.Right, _leftDrills);
                                // Damage scales with the drill's Power and the frame time; the
                                // block is deleted once its Power reaches zero or below.
                                land.Drill((float)(drill.Power * deltaTime));
                                Drilling = true;
                                if (land.Power <= 0f)
                                {
                                    generator.DeleteBlock(land.Chunk, land, true, true);
                                    soundBank.PlayCue("dirt3");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Mirror of the left branch: left drills thrust and right drills dig.
                    SetBoostMode(Parts.DrillLeft);
                    rocketCue.SetVariable("Volume", 96);
                    foreach (DrillPart e in _leftDrills)
                    {
                        DrillPart drillPart = (DrillPart)e;
                        drillPart.DrawFlame = true;
                    }

                    _velocity.X += _speed * deltaTime;
                    if (Grounded == true && Drilling == false && _rightDrills[0].ToDrillMode == false && _rightDrills[0].ToBoostMode == false)
                    {
                        foreach (DrillPart e in _rightDrills)
                        {
                            DrillPart drill = (DrillPart)e;
                        // A 2x2 probe 2 units beyond the drill's right side.
                        var bounds2 = new Rectangle((int)(drill.Position.X + Helper.DRILL_SIZE / 2 + 2), (int)drill.Position.Y, 2, 2);
                        List<Land> lands = generator.LandTree.GetObjects(bounds2);

                            foreach (Land land in lands)
                            {
                                if (!land.Collidable)
                                    continue;

                                AnimateDrill(Parts.DrillRight, true);
                                cue.SetVariable("Pitch", cue.GetVariable("Pitch") + 0.3f);
                                cue.SetVariable("Volume", 85);
                                generator.CreateLandParticles(land, Generator.Side.Left, _rightDrills);
                                land.Drill((float)(drill.Power * deltaTime));
                                Drilling = true;
                                if (land.Power <= 0f)
                                {
                                    generator.DeleteBlock(land.Chunk, land, true, true);
                                    soundBank.PlayCue("dirt3");
                                }
                            }
                        }
                    }
                }

            // Up fires the bottom drills, switches all groups to boost mode and clears Grounded so
            // gravity applies next. Down digs.
            if (vertinput != 0)
                if (vertinput == -1)
                {
                    Grounded = false; //When boosting we are not grounded.
                    SetBoostMode(Parts.DrillBottom);
                    SetBoostMode(Parts.DrillLeft);
                    SetBoostMode(Parts.DrillRight);
                    rocketCue.SetVariable("Volume", 96);
                    _velocity.Y -= _speed * deltaTime;
                    foreach (DrillPart e in _bottomDrills)
                    {
                        DrillPart drillPart = (DrillPart)e;
                        drillPart.DrawFlame = true;
                    }

                }
                else
                {
                    // Digging down needs the vehicle grounded, no sideways drilling this frame,
                    // the bottom group settled in a mode, and X speed within _minGroundedSpeed.
                    if (Grounded == true && Drilling == false && _bottomDrills[0].ToDrillMode == false && _bottomDrills[0].ToBoostMode == false)
                    {
                        if (System.Math.Abs(Velocity.X) <= _minGroundedSpeed)
                        {
                            foreach (DrillPart e in _bottomDrills)
                            {
                                DrillPart drill = e;
                                // A 1x1 probe one unit below the drill's lower edge.
                                var bounds2 = new Rectangle((int)drill.Position.X, (int)(drill.Position.Y + Helper.DRILL_SIZE / 2 + 1), 1, 1);
                                List<Land> lands = generator.LandTree.GetObjects(bounds2);

                                foreach (Land land in lands)
                                {
                                    if (!land.Collidable)
                                        continue;

                                    cue.SetVariable("Pitch", cue.GetVariable("Pitch") + 0.3f);
                                    cue.SetVariable("Volume", 85);
                                    AnimateDrill(Parts.DrillBottom, true);
                                    land.Drill((float)(drill.Power * deltaTime));
                                    generator.CreateLandParticles(land, Generator.Side.Top, _bottomDrills);

                                    // Slides the vehicle toward the tile's horizontal centre at
                                    // 200 units per second and snaps once within 2 units, lining
                                    // the drill up with the hole. At 60 fps a vehicle 10 units off
                                    // moves about 3.3 per frame.
                                    int midpoint = (int)land.Position.X + Helper.LAND_SIZE / 2;
                                    if (Position.X < midpoint)
                                    {
                                        if (midpoint - Position.X >= 2)
                                        {
                                            Position.X += (float)200 * deltaTime;
                                        }
                                        else
                                            Position.X = midpoint;
                                    }
                                    else if (Position.X > midpoint)
                                    {
                                        if (Position.X - midpoint >= 2)
                                        {
                                            Position.X -= (float)200 * deltaTime;
                                        }
                                        else
                                            Position.X = midpoint;
                                    }

                                    Drilling = true;

                                    if (land.Power <= 0f)
                                    {
                                        generator.DeleteBlock(land.Chunk, land, true, true);
                                        soundBank.PlayCue("dirt3");
                                        // Clearing Grounded lets this frame's vertical step apply
                                        // gravity and drop into the opened hole.
                                        Grounded = false;
                                    }
                                }
                            }
                        }
                    }
                }
            // Without drilling, the pitch sinks by 0.5 every frame.
            if (Drilling == false)
            {
                cue.SetVariable("Pitch", cue.GetVariable("Pitch") - 0.5f);
                if (cue.GetVariable("Pitch") == -8)
                    cue.SetVariable("Volume", 80);
            }

            //Apply friction to x axis.
            if (Grounded)
            {
                // Grounded X speed is capped at plus or minus _maxGroundedSpeed, then friction
                // pulls it toward zero, stopping it outright when less than one frame's friction
                // remains. At 60 fps about 26.7 is removed per frame: a speed of 500 becomes
                // 473.3, and 20 becomes 0.
                if (_velocity.X > _maxGroundedSpeed)
                    _velocity.X = _maxGroundedSpeed;
                else if (_velocity.X < -_maxGroundedSpeed)
                    _velocity.X = -_maxGroundedSpeed;

                if (System.Math.Abs(_velocity.X) <= _friction * deltaTime)
                    _velocity.X = 0;
                else if (_velocity.X > 0)
                    _velocity.X = (int)System.Math.Round(_velocity.X) - _friction * deltaTime;
                else
                    _velocity.X = (int)System.Math.Round(_velocity.X) + _friction * deltaTime;
            }

            //Make sure neither X nor Y velocity are hilariously high.
            if (_velocity.X > _maxVelocity)
                _velocity.X = _maxVelocity;
            else if (_velocity.X < -_maxVelocity)
                _velocity.X = -1 * _maxVelocity;

            // Downward speed may reach _maxFallVelocity, but upward speed only _maxVelocity.
            if (_velocity.Y > _maxFallVelocity)
                _velocity.Y = _maxFallVelocity;
            else if (_velocity.Y < -_maxVelocity)
                _velocity.Y = -1 * _maxVelocity;

            

            #region InWater

            // InWater was set by the previous frame's collision pass. On entry a splash plays if
            // speed exceeds 400; while inside, each axis is capped at plus or minus 320.
            if (InWater) {
                if (!waterEntered)
                {
                    if (_velocity.Length() > 400)
                        soundBank.PlayCue("waterhighpitch");
                    waterEntered = true;
                }
                if (_velocity.X > 320)
                    _velocity.X = 320;
                else if (_velocity.X < -320)
                    _velocity.X = -320;

                if (_velocity.Y > 320)
                    _velocity.Y = 320;
                else if (_velocity.Y < -320)
                    _velocity.Y = -320;
            }
            else {
                waterEntered = false;
            }

            #endregion


            // Reset so the ident values read below come from this frame's collisions only.
            ident = 0;

            // Airborne: gravity is added, Y speed is rounded to a whole number, Position moves,
            // then vertical collision decides whether the vehicle has landed.
            if (!Grounded)
            {
                _velocity.Y += (_gravity.Y * deltaTime); //Apply gravity.


                _velocity.Y = (int)System.Math.Round(_velocity.Y);
                Position.Y += _velocity.Y * deltaTime;
                
                foreach (DrillPart e in _bottomDrills)
                {
                    DrillPart drill = (DrillPart)e;
                    drill.Update(gameTime);
                }

                // On a true result the vehicle becomes grounded only if ident is 1, and an impact
                // faster than 2000 costs power scaled by frame time. Otherwise ident 2 means it
                // was pushed up with no land under any bottom drill: the fall stops but the
                // vehicle stays airborne.
                if (HandleCollisions(Vehicle.Direction.Vertical, generator))
                {
                    if (ident == 1)
                    {
                        Grounded = true;
                    }
                    if (_velocity.Y > 2000)
                        hud.DrainPower(2000 * deltaTime);

                    _velocity.Y = 0;
                }
                else
                {
                    if (ident == 2)
                    {
                        _velocity.Y = 0;
                    }
                }
            }
            else
            {

                // Grounded: a 2-unit strip just below the bounds must contain collidable land, or
                // the vehicle starts falling and all groups switch to boost mode. Vertical
                // collision still runs to keep it out of the ground.
                foreach (DrillPart e in _bottomDrills)
                {
                    DrillPart drill = (DrillPart)e;
                    drill.Update(gameTime);
                }

                List<Land> lands = generator.LandTree.GetObjects(new Rectangle(Rectangle.X, Rectangle.Y + Rectangle.Height + 1, Rectangle.Width, 2));

                bool valid = false;

                foreach (Land land in lands)
                {
                    if (land.Collidable)
                        valid = true;
                }
                if (lands.Count == 0 || !valid)
                {
                    Grounded = false;
                    SetBoostMode(Parts.DrillBottom);
                    SetBoostMode(Parts.DrillLeft);
                    SetBoostMode(Parts.DrillRight);
                }
                HandleCollisions(Vehicle.Direction.Vertical, generator);
            }

            
            // X speed is rounded to a whole number before moving, as Y speed is.
            _velocity.X = (int)System.Math.Round(_velocity.X);
            Position.X += _velocity.X * deltaTime;

            foreach (DrillPart e in _leftDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.Update(gameTime);
            }
            foreach (DrillPart e in _rightDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.Update(gameTime);
            }

            // A horizontal hit stops X motion unless the vehicle is grounded and ident is still 1.
            if (HandleCollisions(Vehicle.Direction.Horizontal, generator))
            {
                if (ident != 1 || !Grounded)
                    _velocity.X = 0;
            }

            UpdateBottomDrillPositions();

            // Vertical speed above 200 in either direction, without holding down, counts as
            // leaving the ground.
            if (System.Math.Abs(_velocity.Y) > 200 && vertinput != 1)
            {
                Grounded = false;
                SetBoostMode(Parts.DrillBottom);
                SetBoostMode(Parts.DrillLeft);
                SetBoostMode(Parts.DrillRight);
            }

            _prevPos = Position;
            prevKbState = state;
            prevMouseState = mouseState;

            // Once grounded, a group whose first drill is not in drill mode, not moving to it and
            // not thrusting is switched to drill mode; groups still thrusting keep boost mode.
            if (Grounded && (!_leftDrills[0].DrillMode) && (!_leftDrills[0].ToDrillMode) && !_leftDrills[0].DrawFlame)
                SetDrillMode(Parts.DrillLeft);
            if (Grounded && (!_rightDrills[0].DrillMode) && (!_rightDrills[0].ToDrillMode) && !_rightDrills[0].DrawFlame)
                SetDrillMode(Parts.DrillRight);
            if (Grounded && (!_bottomDrills[0].DrillMode) && (!_bottomDrills[0].ToDrillMode) && !_bottomDrills[0].DrawFlame)
                SetDrillMode(Parts.DrillBottom);

            // With no group thrusting, the rocket cue's RocketPitch is set to -5.
            if (!_leftDrills[0].DrawFlame && !_rightDrills[0].DrawFlame && !_bottomDrills[0].DrawFlame)
            {
                rocketCue.SetVariable("RocketPitch", -5);
                if (!rocketCue.IsPlaying)
                    rocketCue.Stop(AudioStopOptions.Immediate);
            }

            UpdateParts(gameTime);

            UpdateEffects(gameTime);

            //Update the location of the point light.
            generator.UpdatePointLight(Position);

            // The HUD receives the vehicle's bottom edge Y: Position.Y plus half the grid height
            // in DRILL_SIZE units.
            hud.Update(gameTime, (int)Position.Y + _height * Helper.DRILL_SIZE / 2, Position, camera);

            // Exploded items are removed in place; stepping i back keeps the element that shifted
            // into slot i from being skipped.
            for (int i = 0; i < Grenades.Count; i++)
            {
                Grenades[i].Update(gameTime, generator);

                if (Grenades[i].Explode)
                {
                    generator.Explode(Grenades[i].Position, soundBank);
                    Grenades.RemoveAt(i);
                    i--;
                }
            }
            for (int i = 0; i < StickyBombs.Count; i++)
            {
                StickyBombs[i].Update(gameTime, generator);

                if (StickyBombs[i].Explode)
                {
                    generator.Explode(StickyBombs[i].Position, soundBank);
                    StickyBombs.RemoveAt(i);
                    i--;
                }
            }
            // Items overlapping the vehicle bounds go into the HUD cargo and leave the generator's
            // list, with the same index step-back.
            for (int i = 0; i < generator.items.Count; i++)
            {
                if (generator.items[i].Rectangle.Intersects(this.Rectangle))
                {
                    hud.AddCargoItem(ssm, generator.items[i].Type);
                    //COLLECT ITEM SOUND
                    soundBank.PlayCue("plop");
                    generator.items.RemoveAt(i);
                    i--;
                }
            }

        }

        /// <summary>
        /// Updates the non-drill parts; drills are updated inside Update around their own moves.
        /// </summary>
        void UpdateParts(GameTime gameTime)
        {
            foreach (HullPart e in _hulls)
                e.Update(gameTime);
            foreach (CargoPart e in _cargos)
                e.Update(gameTime);
            foreach (FuelPart e in _fuels)
                e.Update(gameTime);
            foreach (BlankPart e in _blanks)
                e.Update(gameTime);

        }

        /// <summary>
        /// Advances each drill's effects; Draw renders them after the part sprites.
        /// </summary>
        void UpdateEffects(GameTime gameTime)
        {
            foreach (DrillPart e in _leftDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.UpdateEffects(gameTime);
            }
            foreach (DrillPart e in _rightDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.UpdateEffects(gameTime);
            }
            foreach (DrillPart e in _bottomDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.UpdateEffects(gameTime);
            }

        }

        /// <summary>
        /// All part sprites share one batch sorted back to front with the camera transform, so
        /// their layering follows the depth each part draws with. Drill effects, grenades and
        /// sticky bombs are drawn after End, each given the same sprite batch and camera.
        /// </summary>
        public void Draw(Camera2D camera, SpriteFont font, SpriteFont hudFont, GameTime gameTime)
        {

            _spriteBatch.Begin(SpriteSortMode.BackToFront, null, null, null, null, null, camera.GetTransformation());

            foreach (DrillPart e in _bottomDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.Draw(_spriteBatch);
            }
            foreach (DrillPart e in _leftDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.Draw(_spriteBatch);
            }
            foreach (DrillPart e in _rightDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.Draw(_spriteBatch);
            }
            foreach (HullPart e in _hulls)
                e.Draw(_spriteBatch);
            foreach (CargoPart e in _cargos)
                e.Draw(_spriteBatch);
            foreach (FuelPart e in _fuels)
                e.Draw(_spriteBatch);
            foreach (BlankPart e in _blanks)
                e.Draw(_spriteBatch);


            _spriteBatch.End();

            foreach (DrillPart e in _bottomDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.DrawEffects(gameTime, _spriteBatch, camera);
            }
            foreach (DrillPart e in _leftDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.DrawEffects(gameTime, _spriteBatch, camera);
            }
            foreach (DrillPart e in _rightDrills)
            {
                DrillPart drill = (DrillPart)e;
                drill.DrawEffects(gameTime, _spriteBatch, camera);
            }

            foreach (Grenade e in Grenades)
                e.Draw(_spriteBatch, camera);
            foreach (StickyBomb e in StickyBombs)
                e.Draw(_spriteBatch, camera);

        }

        /// <summary>
        /// Draws the HUD with the caller's sprite batch rather than the vehicle's own.
        /// </summary>
        public void DrawHUD(SpriteBatch spriteBatch, SpriteFont hudFont, GraphicsDevice gd, Camera2D camera)
        {
            hud.Draw(spriteBatch, hudFont, gd, camera);
        }
    }
}
