using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    /// <summary>
    /// Holds the one sprite sheet texture and the rectangle of every named sprite on it. The names
    /// are enum member names (Misc, Parts, Lands, Effects), read from a text file beside the sheet
    /// with one "name x y width height" line per sprite.
    /// </summary>
    public class SpritesheetManager
    {
        public const string SheetAsset = "Textures/spritesheet";

        Texture2D spriteSheet;
        Dictionary<string, Rectangle> rectangles = new Dictionary<string, Rectangle>();
        Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        public SpritesheetManager(ContentManager content)
        {
            spriteSheet = content.Load<Texture2D>(SheetAsset);

            using (Stream stream = TitleContainer.OpenStream(Path.Combine(content.RootDirectory, SheetAsset + ".txt")))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 5 || parts[0].StartsWith("#"))
                        continue;
                    rectangles[parts[0]] = new Rectangle(int.Parse(parts[1]), int.Parse(parts[2]),
                        int.Parse(parts[3]), int.Parse(parts[4]));
                }
            }
        }

        public Rectangle GetRectangle(string name)
        {
            Rectangle rectangle;
            if (!rectangles.TryGetValue(name, out rectangle))
                throw new KeyNotFoundException("No sprite named " + name + " on the sprite sheet");
            return rectangle;
        }

        public Texture2D GetSpriteSheet()
        {
            return spriteSheet;
        }

        /// <summary>
        /// The named sprite copied into a texture of its own, for the particle systems, which draw
        /// whole textures. Each is made once and kept.
        /// </summary>
        public Texture2D GetTexture(string name)
        {
            Texture2D texture;
            if (!textures.TryGetValue(name, out texture))
            {
                Rectangle rectangle = GetRectangle(name);
                Color[] data = new Color[rectangle.Width * rectangle.Height];
                spriteSheet.GetData(0, rectangle, data, 0, data.Length);
                texture = new Texture2D(spriteSheet.GraphicsDevice, rectangle.Width, rectangle.Height);
                texture.SetData(data);
                textures[name] = texture;
            }
            return texture;
        }
    }
}
