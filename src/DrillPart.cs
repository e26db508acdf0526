using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    /// <summary>
    /// A drill head, bottom, left or right. In drill mode it shows its animated drill sheet and
    /// cuts; in boost mode it shows its thruster and, while DrawFlame is set, fires flames and
    /// smoke out of its outer side. A change of mode takes TRANSITION_TIME seconds, during which
    /// ToDrillMode or ToBoostMode is true and the vehicle lets it cut nothing. It starts in boost
    /// mode.
    /// </summary>
    class DrillPart : Part
    {
        public const float TRANSITION_TIME = 0.25f;

        private float transition;
        private Rectangle sheetRectangle, thrustRectangle;
        private Vector2 outward;
        private RocketParticleSystem flames;
        private SmokePlumeParticleSystem smoke;

        public Parts Type { get; private set; }

        /// <summary>
        /// The rocket's level; each level makes the flame reach further.
        /// </summary>
        public int EngineLevel { get; set; }

        /// <summary>
        /// Block power taken off per second of cutting: 400 at level 0, plus half that per level
        /// (800 at level 2, 6400 at level 30). A 400 dirt block goes in a second at level 0 and
        /// Stone (4000) in ten.
        /// </summary>
        public float Power { get { return 400f * (1 + Level / 2f); } }

        public bool DrillMode { get; private set; }
        public bool ToDrillMode { get; private set; }
        public bool ToBoostMode { get; private set; }
        public bool DrawFlame { get; set; }

        public DrillPart(int partid, int x, int y, int level, int engineLevel, Vehicle parent, Vector2 centerOffset, Parts type, SpritesheetManager ssm)
            : base(partid, x, y, level, parent, centerOffset, ssm)
        {
            Type = type;
            EngineLevel = engineLevel;
            sheetRectangle = ssm.GetRectangle((type.ToString() + "Sheet"));
            thrustRectangle = ssm.GetRectangle((type == Parts.DrillBottom ? Parts.Thrust : type == Parts.DrillLeft ? Parts.ThrustLeft : Parts.ThrustRight).ToString());
            // The flame leaves the side the head is on: down, left or right.
            outward = type == Parts.DrillBottom ? Vector2.UnitY : type == Parts.DrillLeft ? -Vector2.UnitX : Vector2.UnitX;

            flames = new RocketParticleSystem(20, ssm.GetTexture(Effects.Flame.ToString()));
            smoke = new SmokePlumeParticleSystem(30, ssm.GetTexture(Effects.smoke.ToString()));
            // Placed at once, since Vehicle.Rectangle reads the heads' rectangles before their
            // first Update when the parts are rebuilt.
            UpdatePosition();
        }

        /// <summary>
        /// Starts the change to drill mode unless it holds or is under way. Turning back from a
        /// change to boost mode takes only the time already spent on it.
        /// </summary>
        public void SetDrillMode()
        {
            if (ToDrillMode || (DrillMode && !ToBoostMode))
                return;
            transition = ToBoostMode ? TRANSITION_TIME - transition : TRANSITION_TIME;
            ToBoostMode = false;
            ToDrillMode = true;
        }

        /// <summary>
        /// Starts the change to boost mode unless it holds or is under way.
        /// </summary>
        public void SetBoostMode()
        {
            if (ToBoostMode || (!DrillMode && !ToDrillMode))
                return;
            transition = ToDrillMode ? TRANSITION_TIME - transition : TRANSITION_TIME;
            ToDrillMode = false;
            ToBoostMode = true;
        }

        public override void Update(GameTime gametime)
        {
            base.Update(gametime);
            if (!ToDrillMode && !ToBoostMode)
                return;
            transition -= (float)gametime.ElapsedGameTime.TotalSeconds;
            if (transition <= 0)
            {
                DrillMode = ToDrillMode;
                ToDrillMode = ToBoostMode = false;
            }
        }

        /// <summary>
        /// Emits a burst of flame and smoke just outside the thruster while DrawFlame is set, and
        /// moves the particles already out.
        /// </summary>
        public void UpdateEffects(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (DrawFlame)
            {
                // The flame sprite points down, so it is turned from down to outward.
                float rotation = (float)Math.Atan2(outward.Y, outward.X) - MathHelper.PiOver2;
                flames.Velocity = 20 + 60 * EngineLevel;
                flames.AddParticles(Position + outward * Helper.DRILL_SIZE, outward, rotation);
                smoke.AddParticles(Position + outward * Helper.DRILL_SIZE * 1.5f);
            }
            flames.Update(dt);
            smoke.Update(dt);
        }

        /// <summary>
        /// Each system begins its own batch, so this is called after the vehicle's batch ends.
        /// </summary>
        public void DrawEffects(GameTime gameTime, SpriteBatch spriteBatch, Camera2D camera)
        {
            smoke.Draw(spriteBatch, camera.GetTransformation());
            flames.Draw(spriteBatch, camera.GetTransformation());
        }

        /// <summary>
        /// Draws the drill sheet's current frame or the thruster; during a change of mode the new
        /// sprite fades in over the old one (a smaller depth puts it in front in Vehicle's
        /// BackToFront batch).
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            Rectangle frame = new Rectangle(sheetRectangle.X + currentFrame.X * frameSize.X, sheetRectangle.Y + currentFrame.Y * frameSize.Y, frameSize.X, frameSize.Y);
            bool changing = ToDrillMode || ToBoostMode;
            bool showDrill = changing ? ToDrillMode : DrillMode;
            float fadeIn = changing ? 1f - transition / TRANSITION_TIME : 1f;
            if (changing)
                spriteBatch.Draw(Texture, Rectangle, showDrill ? thrustRectangle : frame, Color.White * (1f - fadeIn), 0f, Vector2.Zero, SpriteEffects.None, 1f);
            spriteBatch.Draw(Texture, Rectangle, showDrill ? frame : thrustRectangle, Color.White * fadeIn, 0f, Vector2.Zero, SpriteEffects.None, 0.99f);
        }
    }
}
