using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    /// <summary>
    /// The world. It keeps loaded the 3 by 3 chunks around the view's centre, from their files or
    /// generated, with every block of them in LandTree and the blocks holding water in a tree of
    /// their own for Liquid. It also owns the world's effects: block particles, ore items on the
    /// ground and explosions.
    /// </summary>
    public class Generator
    {
        /// <summary>
        /// The side of a block that faces the drills working it.
        /// </summary>
        public enum Side { Left, Right, Top }

        #region Constants
        /// <summary>
        /// Pooling takes PoolGroups calls of InitializeBlockPoolGradual (1% each) and new games
        /// write FilesPerSide squared chunk files with GenerateFile (2% each): 50 + 2 * 25 = 100.
        /// The groups pool enough blocks for the nine loaded chunks.
        /// </summary>
        const int PoolGroups = 50;
        const int FilesPerSide = 5;
        const string ChunkPrefix = "chunk_";

        /// <summary>
        /// Explode deletes every block whose centre is within this many blocks.
        /// </summary>
        const int ExplosionRadius = 2;
        /// <summary>
        /// Deleting a block wakes the water within this many blocks of it.
        /// </summary>
        const int WakeRadius = 4;
        /// <summary>
        /// Underground, blocks darken over this many blocks of depth and of distance from the light.
        /// </summary>
        const float LightRadius = 8;
        const float MinLight = 0.15f;
        /// <summary>
        /// Bursts of particles thrown by a deleted block.
        /// </summary>
        const int DeleteBursts = 12;
        #endregion

        #region Members
        SpritesheetManager ssm;
        Camera2D camera;
        SpriteBatch spriteBatch;

        Pool<Land> pool = new Pool<Land>();
        int poolGroupsDone;
        int filesWritten;

        List<Chunk> chunks = new List<Chunk>();
        Point center;
        Dictionary<Lands, Rectangle> sources = new Dictionary<Lands, Rectangle>();

        Liquid liquid;
        internal QuadTree<Land> water;
        Vector2 light;
        List<Land> found = new List<Land>();

        // One system of block particles per block type, made when first needed.
        internal Dictionary<Lands, BlockParticleSystem> blockParticles = new Dictionary<Lands, BlockParticleSystem>();
        internal Dictionary<Lands, BlockParticleSystemExplosion> blockExplosions = new Dictionary<Lands, BlockParticleSystemExplosion>();
        internal ExplosionParticleSystem explosion;
        internal ExplosionSmokeParticleSystem smoke;

        /// <summary>
        /// Every block of the loaded chunks; a new tree each time the loaded chunks change.
        /// </summary>
        public QuadTree<Land> LandTree;
        /// <summary>
        /// Ore dropped by deleted blocks, waiting to be picked up.
        /// </summary>
        public List<PickUpItem> items = new List<PickUpItem>();
        #endregion

        /// <summary>
        /// values is null to resume and an array (the loading menu's values, which set nothing
        /// here) for a new game; either way a chunk comes from its file if it has one, else it is
        /// generated.
        /// </summary>
        public Generator(SpritesheetManager ssm, ContentManager content, Camera2D camera,
            GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, string[] values)
        {
            this.ssm = ssm;
            this.camera = camera;
            this.spriteBatch = spriteBatch;

            FillSettings();
            foreach (Lands land in Enum.GetValues(typeof(Lands)))
                sources[land] = ssm.GetRectangle(land.ToString());

            liquid = new Liquid(this);
            LandTree = new QuadTree<Land>(Rectangle.Empty);
            water = new QuadTree<Land>(Rectangle.Empty);

            explosion = new ExplosionParticleSystem(4, ssm.GetTexture(Effects.explosion.ToString()));
            smoke = new ExplosionSmokeParticleSystem(4, ssm.GetTexture(Effects.smoke.ToString()));
        }

        /// <summary>
        /// Gives Helper.settings a Settings for each Lands value it lacks.
        /// </summary>
        internal static void FillSettings()
        {
            foreach (Lands land in Enum.GetValues(typeof(Lands)))
            {
                if (!Helper.settings.ContainsKey(land))
                    Helper.settings[land] = new Settings(land);
            }
        }

        #region Generation
        /// <summary>
        /// The weight of a type at a depth level: ProbabilityMin rising by ProbabilityInterval per
        /// level past StartLevel, capped at ProbabilityMax; 0 outside StartLevel..EndLevel.
        /// </summary>
        internal static int Weight(Settings settings, int level)
        {
            if (level < settings.StartLevel || (settings.EndLevel != -1 && level > settings.EndLevel))
                return 0;
            int weight = settings.ProbabilityMin + settings.ProbabilityInterval * (level - settings.StartLevel);
            return Math.Min(weight, settings.ProbabilityMax);
        }

        /// <summary>
        /// The types that can appear at a depth level, each with its weight.
        /// </summary>
        internal static List<KeyValuePair<Lands, int>> WeightsAt(int level)
        {
            List<KeyValuePair<Lands, int>> weights = new List<KeyValuePair<Lands, int>>();
            foreach (Settings settings in Helper.settings.Values)
            {
                int weight = Weight(settings, level);
                if (weight > 0)
                    weights.Add(new KeyValuePair<Lands, int>(settings.Type, weight));
            }
            return weights;
        }

        /// <summary>
        /// A type picked at random by weight; Dirt if none weighs.
        /// </summary>
        internal static Lands Pick(List<KeyValuePair<Lands, int>> weights, Random random)
        {
            int total = 0;
            foreach (KeyValuePair<Lands, int> weight in weights)
                total += weight.Value;
            if (total == 0)
                return Lands.Dirt;

            int pick = random.Next(total);
            foreach (KeyValuePair<Lands, int> weight in weights)
            {
                pick -= weight.Value;
                if (pick < 0)
                    return weight.Key;
            }
            return Lands.Dirt;
        }

        /// <summary>
        /// The file text of a new chunk. Rows above ground are empty air; the top row of chunk
        /// row 0 is Grass; the rest is picked by level (the chunk row), with a few small pockets
        /// of water enclosed in it.
        /// </summary>
        internal static string GenerateChunkText(int chunkX, int chunkY)
        {
            int n = Helper.CHUNKSIZE_BLOCKS;
            StringBuilder text = new StringBuilder(n * n * 6);
            if (chunkY < 0)
            {
                for (int i = 0; i < n * n; i++)
                    AppendBlock(text, Lands.Dirt, false, 0);
                return text.ToString();
            }

            List<KeyValuePair<Lands, int>> weights = WeightsAt(chunkY);
            Lands[,] types = new Lands[n, n];
            float[,] water = new float[n, n];
            for (int x = 0; x < n; x++)
            {
                for (int y = 0; y < n; y++)
                    types[x, y] = (chunkY == 0 && y == 0) ? Lands.Grass : Pick(weights, Helper.Random);
            }

            // Pockets keep a block of solid ground on every side within the chunk, and stay
            // clear of the surface.
            int pockets = Helper.Random.Next(0, 4);
            int top = chunkY == 0 ? 4 : 1;
            for (int p = 0; p < pockets; p++)
            {
                int width = Helper.Random.Next(2, 6);
                int height = Helper.Random.Next(1, 4);
                int left = Helper.Random.Next(1, n - 1 - width);
                int upper = Helper.Random.Next(top, n - 1 - height);
                for (int x = left; x < left + width; x++)
                {
                    for (int y = upper; y < upper + height; y++)
                        water[x, y] = 1;
                }
            }

            for (int x = 0; x < n; x++)
            {
                for (int y = 0; y < n; y++)
                    AppendBlock(text, types[x, y], water[x, y] == 0, water[x, y]);
            }
            return text.ToString();
        }

        /// <summary>
        /// One block of a chunk file: "type,solid,liquid;".
        /// </summary>
        static void AppendBlock(StringBuilder text, Lands type, bool solid, float liquid)
        {
            text.Append((int)type).Append(',').Append(solid ? '1' : '0').Append(',')
                .Append(liquid.ToString("R", CultureInfo.InvariantCulture)).Append(';');
        }
        #endregion

        #region Loading
        /// <summary>
        /// Pools one group of blocks; true while groups remained.
        /// </summary>
        public bool InitializeBlockPoolGradual()
        {
            if (poolGroupsDone >= PoolGroups)
                return false;
            int blocks = 9 * Helper.CHUNKSIZE_BLOCKS * Helper.CHUNKSIZE_BLOCKS;
            pool.Allocate((blocks + PoolGroups - 1) / PoolGroups);
            poolGroupsDone++;
            return true;
        }

        /// <summary>
        /// Writes the file of the next chunk around the start (loaded ones as they are, others
        /// generated); false once the last is written.
        /// </summary>
        public bool GenerateFile()
        {
            int count = FilesPerSide * FilesPerSide;
            if (filesWritten >= count)
                return false;

            int x = filesWritten % FilesPerSide - FilesPerSide / 2;
            int y = filesWritten / FilesPerSide - FilesPerSide / 2;
            Chunk loaded = FindChunk(x, y);
            if (loaded != null)
                SaveChunk(loaded);
            else if (!File.Exists(Helper.LEVELS_DIR + ChunkName(x, y)))
                SaveCompressedFile(Helper.LEVELS_DIR + ChunkName(x, y), GenerateChunkText(x, y));

            filesWritten++;
            return filesWritten < count;
        }

        /// <summary>
        /// Loads the chunks around the view's centre when that centre has moved to another chunk.
        /// </summary>
        public void Refresh(Rectangle worldSize)
        {
            if (chunks.Count == 0 || ChunkAt(worldSize.Center) != center)
                CalculateCurrent(worldSize);
        }

        /// <summary>
        /// Keeps loaded the chunk under the view's centre and the eight around it: chunks that
        /// leave are written if changed and their blocks pooled, new ones are read or generated,
        /// neighbours linked, new water settled, and LandTree and the water tree rebuilt.
        /// </summary>
        public void CalculateCurrent(Rectangle worldSize)
        {
            center = ChunkAt(worldSize.Center);

            for (int i = chunks.Count - 1; i >= 0; i--)
            {
                if (Math.Abs(chunks[i].X - center.X) > 1 || Math.Abs(chunks[i].Y - center.Y) > 1)
                {
                    UnloadChunk(chunks[i]);
                    chunks.RemoveAt(i);
                }
            }

            List<Chunk> fresh = new List<Chunk>();
            for (int y = center.Y - 1; y <= center.Y + 1; y++)
            {
                for (int x = center.X - 1; x <= center.X + 1; x++)
                {
                    if (FindChunk(x, y) == null)
                        fresh.Add(LoadChunk(x, y));
                }
            }
            chunks.AddRange(fresh);

            foreach (Chunk chunk in chunks)
            {
                chunk.left = FindChunk(chunk.X - 1, chunk.Y);
                chunk.right = FindChunk(chunk.X + 1, chunk.Y);
                chunk.top = FindChunk(chunk.X, chunk.Y - 1);
                chunk.bottom = FindChunk(chunk.X, chunk.Y + 1);
            }

            Rectangle bounds = new Rectangle((center.X - 1) * Helper.CHUNKSIZE_PIXELS,
                (center.Y - 1) * Helper.CHUNKSIZE_PIXELS, 3 * Helper.CHUNKSIZE_PIXELS, 3 * Helper.CHUNKSIZE_PIXELS);
            LandTree = new QuadTree<Land>(bounds);
            foreach (Chunk chunk in chunks)
            {
                foreach (Pool<Land>.Node node in chunk.Blocks)
                    LandTree.Add(node.Item);
            }

            // Only the fresh chunks' water is settled; the water tree is then rebuilt over all the
            // loaded chunks, as its bounds have moved.
            QuadTree<Land> newWater = new QuadTree<Land>(bounds);
            foreach (Chunk chunk in fresh)
            {
                foreach (Pool<Land>.Node node in chunk.Blocks)
                {
                    if (node.Item.Liquid > Liquid.MinMass)
                        newWater.Add(node.Item);
                }
            }
            if (newWater.Count > 0)
                liquid.Settle(ref newWater);

            water = new QuadTree<Land>(bounds);
            foreach (Chunk chunk in chunks)
            {
                foreach (Pool<Land>.Node node in chunk.Blocks)
                {
                    if (node.Item.Liquid > Liquid.MinMass)
                        water.Add(node.Item);
                }
            }
        }

        /// <summary>
        /// A chunk from its file, or generated when it has none (generated ground counts as
        /// changed, so it is written when it leaves).
        /// </summary>
        Chunk LoadChunk(int x, int y)
        {
            int n = Helper.CHUNKSIZE_BLOCKS;
            Chunk chunk = new Chunk(x, y, n, ChunkName(x, y));
            chunk.Size = n;

            string path = Helper.LEVELS_DIR + chunk.Name;
            string text;
            if (File.Exists(path))
                text = LoadCompressedFile(path);
            else
            {
                text = GenerateChunkText(x, y);
                chunk.HasChanges = y >= 0;
            }

            // Each block is "type,solid,liquid;", in the order SaveChunk writes them.
            int at = 0;
            for (int bx = 0; bx < n; bx++)
            {
                for (int by = 0; by < n; by++)
                {
                    int comma = text.IndexOf(',', at);
                    Lands type = (Lands)int.Parse(text.AsSpan(at, comma - at), NumberStyles.Integer, CultureInfo.InvariantCulture);
                    bool solid = text[comma + 1] == '1';
                    int end = text.IndexOf(';', comma + 3);
                    float liquid = float.Parse(text.AsSpan(comma + 3, end - comma - 3), NumberStyles.Float, CultureInfo.InvariantCulture);
                    at = end + 1;

                    Pool<Land>.Node node = pool.Get();
                    node.Item.Set(chunk,
                        new Vector2(x * Helper.CHUNKSIZE_PIXELS + bx * Helper.LAND_SIZE, y * Helper.CHUNKSIZE_PIXELS + by * Helper.LAND_SIZE),
                        type, sources[type], solid, liquid);
                    chunk.Blocks[bx, by] = node;
                }
            }
            return chunk;
        }

        /// <summary>
        /// Writes the chunk if changed, gives its blocks back to the pool and unlinks it.
        /// </summary>
        void UnloadChunk(Chunk chunk)
        {
            if (chunk.HasChanges)
                SaveChunk(chunk);

            int n = Helper.CHUNKSIZE_BLOCKS;
            for (int bx = 0; bx < n; bx++)
            {
                for (int by = 0; by < n; by++)
                {
                    chunk.Blocks[bx, by].Item.Chunk = null;
                    pool.Release(chunk.Blocks[bx, by]);
                    chunk.Blocks[bx, by] = null;
                }
            }

            if (chunk.left != null) chunk.left.right = null;
            if (chunk.right != null) chunk.right.left = null;
            if (chunk.top != null) chunk.top.bottom = null;
            if (chunk.bottom != null) chunk.bottom.top = null;
            chunk.left = chunk.right = chunk.top = chunk.bottom = null;
        }

        Chunk FindChunk(int x, int y)
        {
            foreach (Chunk chunk in chunks)
            {
                if (chunk.X == x && chunk.Y == y)
                    return chunk;
            }
            return null;
        }

        internal static string ChunkName(int x, int y)
        {
            return ChunkPrefix + x + "_" + y;
        }

        /// <summary>
        /// The chunk (column, row) holding a world point.
        /// </summary>
        internal static Point ChunkAt(Point world)
        {
            return new Point((int)Math.Floor(world.X / (double)Helper.CHUNKSIZE_PIXELS),
                (int)Math.Floor(world.Y / (double)Helper.CHUNKSIZE_PIXELS));
        }
        #endregion

        #region Saving
        /// <summary>
        /// Writes every loaded chunk and the map file, which lists the saved chunks.
        /// </summary>
        public void SaveAllChunks()
        {
            Directory.CreateDirectory(Helper.LEVELS_DIR);
            foreach (Chunk chunk in chunks)
                SaveChunk(chunk);

            StringBuilder names = new StringBuilder();
            foreach (string file in Directory.GetFiles(Helper.LEVELS_DIR, ChunkPrefix + "*"))
                names.AppendLine(Path.GetFileName(file));
            SaveCompressedFile(Helper.LEVELS_DIR + Helper.MapFile, names.ToString());
        }

        /// <summary>
        /// Writes the type, solid flag and liquid of each block of the chunk to its file.
        /// </summary>
        void SaveChunk(Chunk chunk)
        {
            int n = Helper.CHUNKSIZE_BLOCKS;
            StringBuilder text = new StringBuilder(n * n * 6);
            for (int bx = 0; bx < n; bx++)
            {
                for (int by = 0; by < n; by++)
                {
                    Land land = chunk.Blocks[bx, by].Item;
                    AppendBlock(text, land.Type, land.Collidable, land.Liquid);
                }
            }
            SaveCompressedFile(Helper.LEVELS_DIR + chunk.Name, text.ToString());
            chunk.HasChanges = false;
        }

        /// <summary>
        /// Deletes the chunk files and the map file of a saved world; other files (the drill's
        /// ship) stay.
        /// </summary>
        public static void DeleteAllFiles()
        {
            if (!Directory.Exists(Helper.LEVELS_DIR))
                return;
            foreach (string file in Directory.GetFiles(Helper.LEVELS_DIR, ChunkPrefix + "*"))
                File.Delete(file);
            if (File.Exists(Helper.LEVELS_DIR + Helper.MapFile))
                File.Delete(Helper.LEVELS_DIR + Helper.MapFile);
        }

        /// <summary>
        /// Writes text GZip-compressed to path, making its directory if needed.
        /// </summary>
        public static void SaveCompressedFile(string path, string text)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            using (FileStream file = File.Create(path))
            using (GZipStream zip = new GZipStream(file, CompressionLevel.Fastest))
            using (StreamWriter writer = new StreamWriter(zip, new UTF8Encoding(false)))
                writer.Write(text);
        }

        /// <summary>
        /// Reads back the text of a file written by SaveCompressedFile.
        /// </summary>
        public static string LoadCompressedFile(string path)
        {
            using (FileStream file = File.OpenRead(path))
            using (GZipStream zip = new GZipStream(file, CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
                return reader.ReadToEnd();
        }
        #endregion

        #region Blocks
        /// <summary>
        /// Empties a block (it stays in its chunk and LandTree) and marks its chunk changed. With
        /// dropItem a cargo block leaves an ore item at its centre; with effects it bursts into
        /// particles. Water near it is woken so it can flow in.
        /// </summary>
        public void DeleteBlock(Chunk chunk, Land land, bool dropItem, bool effects)
        {
            if (land == null || !land.Collidable)
                return;

            land.Collidable = false;
            land.Power = 0;
            if (chunk != null)
                chunk.HasChanges = true;

            Vector2 middle = Centre(land);
            if (dropItem && Helper.settings[land.Type].IsCargo)
                items.Add(new PickUpItem(middle, land, ssm));
            if (effects)
            {
                BlockParticleSystemExplosion burst = BlockExplosion(land.Type);
                for (int i = 0; i < DeleteBursts; i++)
                    burst.AddParticles(middle);
            }

            WakeWater(land);
        }

        /// <summary>
        /// Unsettles the water around a block and puts every wet block there in the water tree.
        /// </summary>
        void WakeWater(Land land)
        {
            Rectangle area = land.Rectangle;
            area.Inflate(WakeRadius * Helper.LAND_SIZE, WakeRadius * Helper.LAND_SIZE);
            found.Clear();
            LandTree.GetObjects(area, ref found);
            foreach (Land wet in found)
            {
                if (wet.Liquid <= 0)
                    continue;
                wet.Settled = false;
                wet.SettleCount = 0;
                if (wet.Liquid > Liquid.MinMass && !water.Contains(wet))
                    water.Add(wet);
            }
        }

        /// <summary>
        /// The starting base: a floor of Brick along the rectangle's bottom row of blocks and
        /// empty blocks above it inside the rectangle.
        /// </summary>
        public void CreateBase(Rectangle rect)
        {
            foreach (Land land in LandTree.GetObjects(rect))
            {
                if (land.Rectangle.Bottom >= rect.Bottom)
                {
                    land.SetType(Lands.Brick, sources[Lands.Brick]);
                    land.Collidable = true;
                    land.Liquid = 0;
                    water.Remove(land);
                }
                else
                    land.Collidable = false;
                if (land.Chunk != null)
                    land.Chunk.HasChanges = true;
            }
        }

        public Land GetLeft(Land land)
        {
            int x, y;
            Index(land, out x, out y);
            if (x > 0)
                return land.Chunk.Blocks[x - 1, y].Item;
            return land.Chunk.left == null ? null : land.Chunk.left.Blocks[Helper.CHUNKSIZE_BLOCKS - 1, y].Item;
        }

        public Land GetRight(Land land)
        {
            int x, y;
            Index(land, out x, out y);
            if (x < Helper.CHUNKSIZE_BLOCKS - 1)
                return land.Chunk.Blocks[x + 1, y].Item;
            return land.Chunk.right == null ? null : land.Chunk.right.Blocks[0, y].Item;
        }

        public Land GetTop(Land land)
        {
            int x, y;
            Index(land, out x, out y);
            if (y > 0)
                return land.Chunk.Blocks[x, y - 1].Item;
            return land.Chunk.top == null ? null : land.Chunk.top.Blocks[x, Helper.CHUNKSIZE_BLOCKS - 1].Item;
        }

        public Land GetBottom(Land land)
        {
            int x, y;
            Index(land, out x, out y);
            if (y < Helper.CHUNKSIZE_BLOCKS - 1)
                return land.Chunk.Blocks[x, y + 1].Item;
            return land.Chunk.bottom == null ? null : land.Chunk.bottom.Blocks[x, 0].Item;
        }

        /// <summary>
        /// A block's column and row within its chunk.
        /// </summary>
        static void Index(Land land, out int x, out int y)
        {
            x = ((int)land.Position.X - land.Chunk.X * Helper.CHUNKSIZE_PIXELS) / Helper.LAND_SIZE;
            y = ((int)land.Position.Y - land.Chunk.Y * Helper.CHUNKSIZE_PIXELS) / Helper.LAND_SIZE;
        }

        static Vector2 Centre(Land land)
        {
            return land.Position + new Vector2(Helper.LAND_SIZE / 2, Helper.LAND_SIZE / 2);
        }
        #endregion

        #region Effects
        /// <summary>
        /// Throws small particles of the block from its worked side, one burst for each drill
        /// facing that side; BlockParticleSystem slows them to rest.
        /// </summary>
        internal void CreateLandParticles(Land land, Side side, List<DrillPart> drills)
        {
            BlockParticleSystem particles = BlockParticles(land.Type);
            Rectangle r = land.Rectangle;
            foreach (DrillPart drill in drills)
            {
                Vector2 at = drill.Position;
                Vector2 where;
                if (side == Side.Top)
                {
                    if (at.X < r.Left || at.X > r.Right)
                        continue;
                    where = new Vector2(at.X, r.Top);
                }
                else
                {
                    if (at.Y < r.Top || at.Y > r.Bottom)
                        continue;
                    where = new Vector2(side == Side.Right ? r.Right : r.Left, at.Y);
                }
                particles.AddParticles(where);
            }
        }

        /// <summary>
        /// Deletes the blocks within ExplosionRadius blocks of position, dropping their ore, with
        /// fire, smoke, the explosion cue and a camera shake.
        /// </summary>
        public void Explode(Vector2 position, SoundBank soundBank)
        {
            float radius = ExplosionRadius * Helper.LAND_SIZE;
            Rectangle area = new Rectangle((int)(position.X - radius), (int)(position.Y - radius), (int)(radius * 2), (int)(radius * 2));
            foreach (Land land in LandTree.GetObjects(area))
            {
                if (land.Collidable && Vector2.Distance(Centre(land), position) <= radius)
                    DeleteBlock(land.Chunk, land, true, true);
            }

            explosion.AddParticles(position);
            smoke.AddParticles(position);
            if (soundBank != null)
                soundBank.PlayCue("explosion");
            if (camera != null)
                camera.Shake(20f, 0.6f);
        }

        BlockParticleSystem BlockParticles(Lands type)
        {
            BlockParticleSystem particles;
            if (!blockParticles.TryGetValue(type, out particles))
            {
                particles = new BlockParticleSystem(400, ssm.GetTexture(type.ToString()));
                blockParticles[type] = particles;
            }
            return particles;
        }

        BlockParticleSystemExplosion BlockExplosion(Lands type)
        {
            BlockParticleSystemExplosion particles;
            if (!blockExplosions.TryGetValue(type, out particles))
            {
                particles = new BlockParticleSystemExplosion(DeleteBursts * 16, ssm.GetTexture(type.ToString()));
                blockExplosions[type] = particles;
            }
            return particles;
        }

        IEnumerable<ParticleSystem> ParticleSystems()
        {
            foreach (ParticleSystem particles in blockParticles.Values)
                yield return particles;
            foreach (ParticleSystem particles in blockExplosions.Values)
                yield return particles;
            yield return explosion;
            yield return smoke;
        }

        /// <summary>
        /// Stores the drill's position, which lights the ground around it.
        /// </summary>
        public void UpdatePointLight(Vector2 position)
        {
            light = position;
        }

        /// <summary>
        /// Moves the particles and the ore items: items fall until they rest on a solid block,
        /// fall again when it goes, and are removed when their time runs out.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (ParticleSystem particles in ParticleSystems())
                particles.Update(dt);

            for (int i = 0; i < items.Count; i++)
            {
                PickUpItem item = items[i];
                if (item.atRest)
                {
                    Rectangle below = new Rectangle(item.Rectangle.X, item.Rectangle.Bottom, item.Rectangle.Width, 2);
                    found.Clear();
                    LandTree.GetObjects(below, ref found);
                    item.atRest = found.Exists(land => land.Collidable);
                }
                item.Update(gameTime);
                item.HandleCollisions(Vehicle.Direction.Vertical, this);
                if (item.TimeToLive <= 0)
                {
                    items.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Runs one step of the water of the loaded chunks.
        /// </summary>
        public void SimulateAllWater()
        {
            if (water.Count > 0)
                liquid.Simulate(ref water);
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Draws the solid blocks in view, darkened underground by depth and by distance from the
        /// point light, then the ore items in view.
        /// </summary>
        public void Draw(Matrix m, Camera2D camera, SpriteFont font, GameTime gameTime)
        {
            Rectangle view = camera.WorldSize;
            found.Clear();
            LandTree.GetObjects(view, ref found);

            Texture2D sheet = ssm.GetSpriteSheet();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, m);
            foreach (Land land in found)
            {
                if (land.Collidable)
                    spriteBatch.Draw(sheet, land.Rectangle, land.sourceRectangle, LightOf(land));
            }
            spriteBatch.End();

            foreach (PickUpItem item in items)
            {
                if (item.Rectangle.Intersects(view))
                    item.Draw(spriteBatch, camera);
            }
        }

        /// <summary>
        /// White above ground; below, darker with depth and with distance from the light, by
        /// whichever is less, down to MinLight.
        /// </summary>
        Color LightOf(Land land)
        {
            if (land.Position.Y <= 0)
                return Color.White;
            float reach = LightRadius * Helper.LAND_SIZE;
            float depth = land.Position.Y / reach;
            float distance = Vector2.Distance(Centre(land), light) / reach;
            float bright = MathHelper.Lerp(1f, MinLight, MathHelper.Clamp(Math.Min(depth, distance), 0, 1));
            return new Color(bright, bright, bright);
        }

        /// <summary>
        /// Draws each block holding water in view with the WaterTransparent sprite, filled from
        /// the bottom by its level (capped at 1).
        /// </summary>
        public void DrawWater(Camera2D camera)
        {
            if (water.Count == 0)
                return;
            found.Clear();
            water.GetObjects(camera.WorldSize, ref found);

            Rectangle source = ssm.GetRectangle(Misc.WaterTransparent.ToString());
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, camera.GetTransformation());
            foreach (Land land in found)
            {
                float level = Math.Min(land.Liquid, 1f);
                if (level <= Liquid.MinMass)
                    continue;
                int height = Math.Max(1, (int)(Helper.LAND_SIZE * level));
                int sourceHeight = Math.Max(1, (int)(source.Height * level));
                spriteBatch.Draw(ssm.GetSpriteSheet(),
                    new Rectangle(land.Rectangle.X, land.Rectangle.Bottom - height, Helper.LAND_SIZE, height),
                    new Rectangle(source.X, source.Bottom - sourceHeight, source.Width, sourceHeight),
                    Color.White);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the particle systems that have particles in flight through the camera.
        /// </summary>
        public void DrawLandParticles(GameTime gameTime, Camera2D camera)
        {
            Matrix transform = camera.GetTransformation();
            foreach (ParticleSystem particles in ParticleSystems())
            {
                if (particles.ActiveParticles > 0)
                    particles.Draw(spriteBatch, transform);
            }
        }
        #endregion
    }
}
