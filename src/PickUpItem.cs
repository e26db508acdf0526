/*
 * Collectible block that falls from a point, bounces off collidable land and comes to rest. Update
 * counts TimeToLive down and moves the item while it is not at rest. HandleCollisions is called
 * once per axis with nearby land from the generator's LandTree and pushes the item out. Draw
 * outlines the item with the blank sprite under the camera transform. Position is the top-left
 * corner, and Update rebuilds Rectangle from it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class PickUpItem
    {
        #region Fields

        public Vector2 Position;

        int size;
        Vector2 velocity;

        public Lands Type;

        SpritesheetManager ssm;

        #endregion

        #region Properties

        public Rectangle sourceRectangle { get; set; }
        public Rectangle sourceRectangleBlank { get; set; }

        public float TimeToLive { get; private set; }

        public Rectangle Rectangle { get; set; }

        #endregion

        #region Member Methods

        public PickUpItem(Vector2 position, Land land, SpritesheetManager ssm)
        {
            this.ssm = ssm;
            sourceRectangle = land.sourceRectangle;
            sourceRectangleBlank = ssm.GetRectangle(Misc.Blank.ToString());

            size = 50;
            Type = land.Type;
            // Offsetting by half the 50-pixel size centres the item on the given point, so (100,
            // 200) gives a top-left corner of (75, 175).
            Position = new Vector2(position.X - size / 2, position.Y - size / 2);
            Rectangle = new Rectangle((int) position.X, (int) position.Y, size, size);
            // This is in seconds, since Update subtracts elapsed seconds from it.
            TimeToLive = 500f;
            velocity = new Vector2(0, 150f);
        }

        // Update
        public void Update(GameTime gameTime)
        {
            var dt = (float) gameTime.ElapsedGameTime.TotalSeconds;
            TimeToLive -= dt;

            if (!atRest)
            {
                Position.Y += velocity.Y*dt;

                // Gravity adds 50 per update, not scaled by dt, until the speed reaches 2000. The
                // starting speed is 150 downward.
                if (velocity.Y < 2000f)
                    velocity.Y += 50f;
            }

            Rectangle = new Rectangle((int) Position.X, (int) Position.Y, (int) size, (int) size);
        }

        public bool atRest { get; set; }

        // HandleCollisions
        public bool HandleCollisions(Vehicle.Direction direction, Generator generator)
        {
            bool retVal = false;

            Rectangle player = Rectangle;
            List<Land> neighbors = generator.LandTree.GetObjects(player);

            foreach (Land block in neighbors)
            {
                if (!block.Collidable)
                    continue;

            Vector2 depth;

                if (TileIntersects(player, block.Rectangle, direction, out depth))
                {
                    // A push applies only when its X part is under 40. A vertical push has X of 0,
                    // so it always applies.
                    if (System.Math.Abs(depth.X) < 40)
                        Position += depth;

                    // Later neighbours in the same loop are tested against the pushed box.
                    player = new Rectangle((int) Position.X, (int) Position.Y, size, size);
                    retVal = true;

                    // Each hit reverses and halves the vertical speed, even for horizontal hits.
                    // For example, 400 becomes -200, then 100, then -50, and -50 is under 100 in
                    // magnitude, so the item is set at rest.
                    velocity.Y *= -1;
                    velocity.Y /= 2;

                    if (System.Math.Abs(velocity.Y) < 100)
                        {
                            velocity.Y = 0;
                            atRest = true;
                        }
                }

            }

            return retVal;
        }

        bool TileIntersects(Rectangle player, Rectangle block, Vehicle.Direction direction, out Vector2 depth)
        {
            // Only the axis named by direction is measured. A nonzero depth on that axis counts as
            // an intersection.
            depth = direction == Vehicle.Direction.Vertical ? 
                new Vector2(0, Helper.GetVerticalIntersectionDepth(player, block)) : 
                new Vector2(Helper.GetHorizontalIntersectionDepth(player, block), 0);
            return (depth.Y != 0 || depth.X != 0);
        }

        // Draw
        public void Draw(SpriteBatch spriteBatch, Camera2D camera)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, 
                              null, null, null, camera.GetTransformation());

            // The blank sprite is drawn 4 pixels larger on every side first, so the block sprite
            // on top leaves a white border.
            spriteBatch.Draw(ssm.GetSpriteSheet(),
                             new Rectangle(
                                           Rectangle.X - 4, Rectangle.Y - 4,
                                           Rectangle.Width + 8, Rectangle.Height + 8), 
                             ssm.GetRectangle(Misc.Blank.ToString()), Color.White);

            spriteBatch.Draw(ssm.GetSpriteSheet(), Rectangle, sourceRectangle, Color.White);
            spriteBatch.End();
        }

        #endregion
    }


    
}
