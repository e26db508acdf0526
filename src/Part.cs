/*
 * Base class for the parts of a vehicle. Each part takes its texture and sprite-sheet region from
 * a SpritesheetManager and keeps a grid offset from its parent Vehicle. Update recomputes the
 * part's screen position from the parent's position every frame. Setting Level on a HullPart also
 * sets its Power and can swap its sprite region, so the manager must be stored before Level is
 * set. LoadContent keeps that order. Draw centers the part on Position, while DrawAt places it
 * against any given point at a fixed 40-pixel size.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Infinidrill
{
    public abstract class Part
    {
        #region Fields

        private int _level;
        private Texture2D _texture;
        private Vector2 _position;
        protected Vector2 _offset;
        private Vehicle _parent;

        public SpritesheetManager ssm;

        #endregion

        #region Properties

        public string Name { get; set; }
        public Texture2D Texture { get { return _texture; } set { _texture = value; } }
        public Rectangle SourceRectangle { get; set; }
        /// <summary>
        /// A square of Helper.DRILL_SIZE centered on Position: left and top are the position minus
        /// half the size. For example, with a size of 40 and a position of (100,60), the rectangle
        /// is (80,40,40,40).
        /// </summary>
        public virtual Rectangle Rectangle { 
            get 
            {
                return new Rectangle((int)_position.X - Helper.DRILL_SIZE/2, (int)_position.Y - Helper.DRILL_SIZE/2, Helper.DRILL_SIZE, Helper.DRILL_SIZE);
            }
        
        }
        public Vehicle Parent { get { return _parent; } }
        /// <summary>
        /// Absolute position on screen
        /// </summary>
        public Vector2 Position { get { return _position; } set { _position = value; } }

        /// <summary>
        /// Offset where part should be placed from center of vehicle
        /// </summary>
        public Vector2 Offset { get { return _offset; } }

        /// <summary>
        /// Level of the part. Determines texture to use.
        /// </summary>
        public int Level { get { return _level; }
            set
            {
                _level = value;
                // This is an exact type check, so only a HullPart itself matches. Power is
                // (Level+1)*20, so level 4 gives 100. For levels 0–4 or above 30 no branch runs,
                // and SourceRectangle keeps its previous region, which in LoadContent is the
                // region for the part id.
                if (this.GetType() == typeof(HullPart))
                {
                    ((HullPart)this).Power = (Level + 1) * 20;

                    if (_level >= 5 && _level < 10)
                    {
                        SourceRectangle = ssm.GetRectangle(Parts.HullBlue.ToString());
                    }
                    else if (_level >= 10 && _level < 15)
                    {
                        SourceRectangle = ssm.GetRectangle(Parts.HullGreen.ToString());
                    }
                    else if (_level >= 15 && _level < 20)
                    {
                        SourceRectangle = ssm.GetRectangle(Parts.HullRed.ToString());
                    }
                    else if (_level >= 20 && _level < 25)
                    {
                        SourceRectangle = ssm.GetRectangle(Parts.HullYellow.ToString());
                    }
                    else if (_level >= 25 && _level < 30)
                    {
                        SourceRectangle = ssm.GetRectangle(Parts.HullOrange.ToString());
                    }
                    else if (_level == 30)
                    {
                        SourceRectangle = ssm.GetRectangle(Parts.HullPurple.ToString());
                    }
                    
                }
            }
        }
        public int PartID { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        #endregion

        //Animation
        public bool Animate = false; //toggle possible

        /// <summary>
        /// Update compares fps against accumulated milliseconds, so it is the time per frame rather
        /// than a rate. sheetSize.X is the number of columns stepped through.
        /// </summary>
        protected Point frameSize = new Point(64, 64);
        protected Point currentFrame = new Point(0, 0);
        protected Point sheetSize = new Point(4, 1);
        protected int framestart = 0;
        protected int fps = 70;

        public Part(int partid, int x, int y, int level, Vehicle parent, Vector2 centerOffset, SpritesheetManager ssm)
        {
            LoadContent(partid, x, y, level, parent, centerOffset, ssm);
        }

        /// <summary>
        /// ssm must be assigned before Level, because the Level setter reads ssm for hull parts.
        /// The sprite region key is the Parts enum name of partid.
        /// </summary>
        private void LoadContent(int partid, int x, int y, int level, Vehicle parent, Vector2 centerOffset, SpritesheetManager ssm)
        {
            this.ssm = ssm;
            SourceRectangle = ssm.GetRectangle(((Parts)partid).ToString());
            Texture = ssm.GetSpriteSheet();

            X = x;
            Y = y;
            PartID = partid;
            _parent = parent;
            _offset = centerOffset;
            Level = level;

            // Part ids not listed here leave Name unset.
            if (partid == 1)
                Name = "Hull";
            else if (partid == 3 || partid == 4 || partid == 2)
                Name = "Drill";
            else if (partid == 5)
                Name = "Fuel Tank";
            else if (partid == 6)
                Name = "Cargo Bay";
            else if (partid == 20)
                Name = "Blank Module";
        }

        /// <summary>
        /// Position is the parent position plus the offset scaled by Helper.DRILL_SIZE. An offset
        /// of (1,0) puts the part one tile right of the vehicle center.
        /// </summary>
        public virtual void Update(GameTime gametime)
        {
            _position = new Vector2(_parent.Position.X + _offset.X * Helper.DRILL_SIZE, _parent.Position.Y + _offset.Y * Helper.DRILL_SIZE);
            if (Animate)
            {
                framestart += gametime.ElapsedGameTime.Milliseconds;
                if (framestart > fps)
                {
                    // Subtracting fps instead of resetting to zero keeps the leftover
                    // milliseconds, so frame timing does not drift when a tick overshoots.
                    framestart -= fps;

                    //next frame
                    currentFrame.X++;
                    if (currentFrame.X >= sheetSize.X)
                    {
                        //next row
                        currentFrame.X = 0;
                        currentFrame.Y++;
                        if (currentFrame.Y <= sheetSize.Y)
                        {
                            currentFrame.Y = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same position formula as Update but skips the animation step. This refreshes
        /// Position without advancing frames.
        /// </summary>
        public void UpdatePosition()
        {
            Position = new Vector2(Parent.Position.X + Offset.X * Helper.DRILL_SIZE, Parent.Position.Y + Offset.Y * Helper.DRILL_SIZE); //X is offset from center of the vehicle!
        }

        /// <summary>
        /// Draws through Rectangle, so the sprite is centered on Position at layer depth 1.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            //Center around vehicle
            spriteBatch.Draw(Texture, Rectangle, SourceRectangle, Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
        }

        /// <summary>
        /// Ignores Position and Helper.DRILL_SIZE and uses a fixed 40-pixel tile. The offset point
        /// is used as the top-left corner, not the center. For example, drillPosition (200,100)
        /// with offset (-1,0) draws at (160,100,40,40).
        /// </summary>
        public virtual void DrawAt(SpriteBatch spriteBatch, Vector2 drillPosition)
        {
            int drillSize = 40;
            Vector2 position = new Vector2(drillPosition.X + _offset.X * drillSize, drillPosition.Y + _offset.Y * drillSize); //X is offset from center of the vehicle!
            spriteBatch.Draw(Texture, new Rectangle((int)position.X, (int)position.Y, drillSize, drillSize), SourceRectangle, Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
        }
    }
}
