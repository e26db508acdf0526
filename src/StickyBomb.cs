/*
 * Simulates a thrown bomb that falls under gravity with per-axis friction, stops on touching
 * collidable land and flags itself to explode when its countdown ends. Update must be called each
 * frame with the generator whose LandTree supplies collision candidates. Draw renders it through
 * the camera's transform in its own sprite batch pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class StickyBomb
    {
        public Vector2 Velocity;
        public Vector2 Position;
        private bool stuck;
        private bool explode;
        private Texture2D texture;
        public float timer = 5f;

        private float _friction = 200f;
        private Vector2 _gravity = new Vector2(0f, 1400f);
        private float rotation = 0;

        public bool Stuck
        {
            get { return stuck; }
            set { stuck = value; }
        }
        public bool Explode
        {
            get { return explode; }
            set { explode = value; }
        }
        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public StickyBomb(Vector2 position, Vector2 velocity, Texture2D texture, float timer)
        {
            this.Texture = texture;
            this.Position = position;
            this.Velocity = velocity;
            this.timer = timer;
        }

        public Rectangle Rectangle
        {
            get
            {
                // A fixed 10×10 box at the truncated position, used both for collisions and as the
                // draw position.
                return new Rectangle((int)Position.X, (int)Position.Y, 10, 10);
            }
        }

        public enum Direction
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Each test compares only one axis's extents, so any candidate overlapping on that axis
        /// counts, whatever its place on the other.
        /// </summary>
        private bool TileIntersectsPlayer(Rectangle player, Rectangle block, Direction direction, out Vector2 depth)
        {
            depth = direction == Direction.Vertical
                        ? new Vector2(0, Helper.GetVerticalIntersectionDepth(player, block))
                        : new Vector2(Helper.GetHorizontalIntersectionDepth(player, block), 0);
            return depth.Y != 0 || depth.X != 0;
        }

        private void HandleCollisions(Direction direction, Generator generator)
        {
            Rectangle rectangle = this.Rectangle;
            var potentialColliders = generator.LandTree.GetObjects(rectangle);
            // Cleared first, then set again on any overlap with collidable land. The depth is not
            // used to push the bomb out; only velocity is zeroed.
            Stuck = false;
            foreach (Land land in potentialColliders)
            {
                if (!land.Collidable)
                    continue;

                Vector2 depth;
                if (TileIntersectsPlayer(rectangle, land.Rectangle, direction, out depth))
                {
                    Velocity = Vector2.Zero;
                    Stuck = true;
                    rectangle = this.Rectangle;
                }
            }
        }

        public void Update(GameTime gameTime, Generator generator)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Explode is only set here and never cleared, and the bomb keeps simulating after it
            // is set.
            timer -= elapsed;
            if (timer <= 0)
            {
                Explode = true;
            }
            // Once Stuck is true this block is skipped, so HandleCollisions never runs again to
            // clear it.
            if (!Stuck)
            {
                // Apply physics
                Velocity.Y += _gravity.Y * elapsed;

                // After rounding to a whole number, friction pulls each axis 200·dt toward zero,
                // snapping to 0 when within one step. At dt = 1/60, a Y velocity from rest gains
                // 23.33, rounds to 23 and ends near 19.67; an X velocity of 2 becomes 0.
                if (Math.Abs(Velocity.Y) <= _friction * elapsed)
                    Velocity.Y = 0f;
                else if (Velocity.Y > 0)
                    Velocity.Y = (float)Math.Round(Velocity.Y) - _friction * elapsed;
                else
                    Velocity.Y = (float)Math.Round(Velocity.Y) + _friction * elapsed;

                if (Math.Abs(Velocity.X) <= _friction * elapsed)
                    Velocity.X = 0f;
                else if (Velocity.X > 0)
                    Velocity.X = (float)Math.Round(Velocity.X) - _friction * elapsed;
                else
                    Velocity.X = (float)Math.Round(Velocity.X) + _friction * elapsed;

                // Y moves and is tested before X, so a vertical hit zeroes Velocity and the X step
                // after it moves nothing.
                Position.Y += Velocity.Y * elapsed;
                HandleCollisions(Direction.Vertical, generator);

                Position.X += Velocity.X * elapsed;
                HandleCollisions(Direction.Horizontal, generator);
                // Spin grows with speed: at 500 units per second the sprite turns 5 radians per
                // second.
                rotation += (Velocity.Length() / 100f) * (elapsed);
            }
        }

        public void Draw(SpriteBatch spritebatch, Camera2D camera)
        {
            spritebatch.Begin(SpriteSortMode.BackToFront,
                BlendState.AlphaBlend,
                null, null, null, null,
                camera.GetTransformation());           
            // Drawn at the collision box's whole-number corner, rotating about texture pixel (30,
            // 40).
            spritebatch.Draw(Texture, new Vector2(Rectangle.X, Rectangle.Y), null, Color.White, rotation, new Vector2(30, 40), 1.0f, SpriteEffects.None, 0f);
            spritebatch.End();
        }
    }
}
