using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    /// <summary>
    /// Falls under gravity and bounces off collidable land, keeping BOUNCE of its speed across
    /// the surface it hits. It counts down to Explode; the vehicle then blows it up.
    /// </summary>
    public class Grenade
    {
        private const int SIZE = 32;
        private const float BOUNCE = 0.5f;

        public Vector2 Velocity;
        /// <summary>
        /// The centre of the grenade, where it explodes.
        /// </summary>
        public Vector2 Position;
        public float timer;
        public bool Explode { get; set; }

        private Vector2 _gravity = new Vector2(0f, 1400f);
        private float _maxFallVelocity = 3000f;
        private float rotation = 0;
        private SpritesheetManager ssm;

        public Grenade(Vector2 position, Vector2 velocity, SpritesheetManager ssm, float timer)
        {
            this.ssm = ssm;
            this.Position = position;
            this.Velocity = velocity;
            this.timer = timer;
        }

        public Rectangle Rectangle
        {
            get { return new Rectangle((int)Position.X - SIZE / 2, (int)Position.Y - SIZE / 2, SIZE, SIZE); }
        }

        /// <summary>
        /// Pushes the grenade out of every collidable land it overlaps along one axis. Velocity
        /// on that axis reverses and damps when it pointed into the land; a slow vertical rebound
        /// stops, and a landing also slows it across.
        /// </summary>
        private void HandleCollisions(Vehicle.Direction direction, Generator generator)
        {
            foreach (Land land in generator.LandTree.GetObjects(Rectangle))
            {
                if (!land.Collidable)
                    continue;
                if (direction == Vehicle.Direction.Vertical)
                {
                    float depth = Helper.GetVerticalIntersectionDepth(Rectangle, land.Rectangle);
                    Position.Y += depth;
                    if (depth * Velocity.Y < 0)
                    {
                        Velocity.Y *= -BOUNCE;
                        Velocity.X *= 0.8f;
                        if (Math.Abs(Velocity.Y) < 60)
                            Velocity.Y = 0;
                    }
                }
                else
                {
                    float depth = Helper.GetHorizontalIntersectionDepth(Rectangle, land.Rectangle);
                    Position.X += depth;
                    if (depth * Velocity.X < 0)
                        Velocity.X *= -BOUNCE;
                }
            }
        }

        public void Update(GameTime gameTime, Generator generator)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            timer -= elapsed;
            if (timer <= 0)
                Explode = true;

            Velocity.Y = Math.Min(Velocity.Y + _gravity.Y * elapsed, _maxFallVelocity);

            // Y is moved and resolved before X, as StickyBomb does.
            Position.Y += Velocity.Y * elapsed;
            HandleCollisions(Vehicle.Direction.Vertical, generator);
            Position.X += Velocity.X * elapsed;
            HandleCollisions(Vehicle.Direction.Horizontal, generator);

            // Rolls with its sideways speed: 100 px/s turns it 1 radian per second.
            rotation += Velocity.X / 100f * elapsed;
        }

        /// <summary>
        /// Opens its own batch with the camera transform, so it is called outside any Begin/End.
        /// </summary>
        public void Draw(SpriteBatch spritebatch, Camera2D camera)
        {
            Rectangle source = ssm.GetRectangle(Misc.bomb.ToString());
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, camera.GetTransformation());
            spritebatch.Draw(ssm.GetSpriteSheet(), Position, source, Color.White, rotation,
                new Vector2(source.Width / 2f, source.Height / 2f), (float)SIZE / source.Width, SpriteEffects.None, 0f);
            spritebatch.End();
        }
    }
}
