using Microsoft.Xna.Framework;

namespace Infinidrill
{
    /// <summary>
    /// One block of the world, LAND_SIZE pixels square, kept in a chunk and in the generator's
    /// LandTree. An emptied block stays a Land that is not collidable, so it can hold water.
    /// Blocks are pooled: Set gives a reused block its new place and kind.
    /// </summary>
    public class Land : IQuadStorable
    {
        /// <summary>
        /// Top-left corner in world pixels.
        /// </summary>
        public Vector2 Position;
        public Rectangle Rectangle;
        public Lands Type;
        public Rectangle sourceRectangle;
        public bool Collidable;
        /// <summary>
        /// What is left to drill; starts at the type's Settings.Power.
        /// </summary>
        public float Power;
        public Chunk Chunk;

        float liquid;
        /// <summary>
        /// Water held, 1 for a full block (more when compressed). A change marks the chunk, so
        /// water that moves is written when its chunk leaves.
        /// </summary>
        public float Liquid
        {
            get { return liquid; }
            set
            {
                if (value != liquid && Chunk != null)
                    Chunk.HasChanges = true;
                liquid = value;
            }
        }
        public bool Settled { get; set; }
        public int SettleCount { get; set; }

        public Rectangle Rect
        {
            get { return Rectangle; }
        }

        /// <summary>
        /// Blocks never move.
        /// </summary>
        public bool HasMoved
        {
            get { return false; }
        }

        /// <summary>
        /// Places the block and gives it a kind; water and power start afresh.
        /// </summary>
        public void Set(Chunk chunk, Vector2 position, Lands type, Rectangle source, bool collidable, float liquid)
        {
            Chunk = chunk;
            Position = position;
            Rectangle = new Rectangle((int)position.X, (int)position.Y, Helper.LAND_SIZE, Helper.LAND_SIZE);
            SetType(type, source);
            Collidable = collidable;
            this.liquid = liquid;
            Settled = false;
            SettleCount = 0;
        }

        /// <summary>
        /// Changes the kind of block, restoring its power from the type's Settings.
        /// </summary>
        public void SetType(Lands type, Rectangle source)
        {
            Type = type;
            sourceRectangle = source;
            Settings settings;
            Power = Helper.settings.TryGetValue(type, out settings) ? settings.Power : 0;
        }

        /// <summary>
        /// Takes amount off the block's power; at zero or below the caller deletes it.
        /// </summary>
        public void Drill(float amount)
        {
            Power -= amount;
        }
    }
}
