/*
 * Shared static state and utilities: a settings dictionary and a random generator, size constants
 * for generation chunks, and a set of hand-made integer grids with a cursor for stepping forward
 * and back through them. It also computes rectangle overlap depths one axis at a time. The overlap
 * functions return a signed amount that separates the first rectangle from the second along one
 * axis, and RandomBetween draws a uniform float between two bounds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Infinidrill
{
    public static class Helper
    {
        public static Dictionary<Lands, Settings> settings = new Dictionary<Lands, Settings>();
        /// <summary>
        /// One generator serves all callers and is used by RandomBetween.
        /// </summary>
        public static Random Random = new Random();

        // Size of generation chunks
        public static int DRILL_SIZE = 64;
        /// <summary>
        /// Static fields initialize in textual order, so LAND_SIZE must stay above the two chunk
        /// sizes that read it. If it moved below them, they would see 0, and CHUNKSIZE_BLOCKS would
        /// divide by zero.
        /// </summary>
        public static int LAND_SIZE = 192;
        public static int CHUNKSIZE_PIXELS = LAND_SIZE * 64; // 64 LAND_SIZE-width tiles
        /// <summary>
        /// 192 × 64 = 12288 pixels, and dividing back by 192 gives 64 blocks per chunk side.
        /// </summary>
        public static int CHUNKSIZE_BLOCKS = CHUNKSIZE_PIXELS / LAND_SIZE;
        public static string LEVELS_DIR = "Content/Levels/";
        public static string MapFile = "mapdata";
        /// <summary>
        /// Grids are indexed [row, column], and GetLength(0) is the row count, so _1x2 is three
        /// rows by three columns.
        /// </summary>
        public static int[,] _1x1 = new int[,] { 
        {3,20,4},
        {0,2,0},
        };

        public static int[,] _1x2 = new int[,] { 
        {3,20,4},
        {3,20,4},
        {0,2,0},
        };

        public static int[,] _1x3 = new int[,] { 
        {3,20,4},
        {3,20,4},
        {3,20,4},
        {0,2,0},
        };

        public static int[,] _1x4 = new int[,] { 
        {3,20,4},
        {3,20,4},
        {3,20,4},
        {3,20,4},
        {0,2,0},

        };

        public static int[,] _1x5 = new int[,] { 
        {3,20,4},
        {3,20,4},
        {3,20,4},
        {3,20,4},
        {3,20,4},
        {0,2,0},
        };

        public static int[,] _4x2 = new int[,] { 
        {3,20,20,20,20,4},
        {3,20,20,20,20,4},
        {0,2,2,2,2,0},
        };

        public static int[,] _4x3 = new int[,] { 
        {3,20,20,20,20,4},
        {3,20,20,20,20,4},
        {3,20,20,20,20,4},
        {0,2,2,2,2,0},
        };

        public static int[,] _4x4 = new int[,] { 
        {3,20,20,20,20,4},
        {3,20,20,20,20,4},
        {3,20,20,20,20,4},
        {3,20,20,20,20,4},
        {0,2,2,2,2,0},
        };

        public static int[,] _donut = new int[,] { 
        {3,20,20,20,20,4},
        {3,20,0,0,20,4},
        {3,20,0,0,20,4},
        {3,20,20,20,20,4},
        {0,2,2,2,2,0},
        };

        public static int[,] _7x4 = new int[,] { 
        {3,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,0,0,0,0,0,0,0,20,20,0,0,0,0,0,0,0,20,20,0,0,20,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,0,20,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,0,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,0,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,0,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,0,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,0,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,0,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,0,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,0,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,0,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,0,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,0,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,0,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,0,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,0,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,2,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,0,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,0,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,0,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,0,20,20,20,20,20,0,20,20,20,20,20,0,20,20,0,20,20,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,0,0,0,0,20,20,20,20,20,0,0,0,0,0,0,0,20,20,0,20,20,20,20,20,0,20,20,20,20,20,20,20,20,20,20,20,4},
        {3,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,4},
        {0,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,2,0}};

        /// <summary>
        /// Cursor into the nine grids that GetNextMap and GetPrevMap step through. It starts at 1,
        /// the position of _1x1.
        /// </summary>
        public static int currentMap = 1;

        /// <summary>
        /// Advances first, then picks the grid for the new value. From the start value 1, the first
        /// call returns _1x2. From 9 (_donut), the next call reaches 10, falls to the last branch
        /// and wraps to 1 with _1x1. Any other value outside 1 to 9 after the increment also lands
        /// on _1x1.
        /// </summary>
        public static int[,] GetNextMap()
        {
            currentMap++;
            if (currentMap == 2)
                return _1x2;
            else if (currentMap == 3)
                return _1x3;
            else if (currentMap == 4)
                return _1x4;
            else if (currentMap == 5)
                return _1x5;
            else if (currentMap == 6)
                return _4x2;
            else if (currentMap == 7)
                return _4x3;
            else if (currentMap == 8)
                return _4x4;
            else if (currentMap == 9)
                return _donut;
            else { currentMap = 1; return _1x1; }
        }
        /// <summary>
        /// Mirrors GetNextMap: it decrements, then picks. From 1 it reaches 0 and wraps to 9 with
        /// _donut, and any value outside 1 to 8 after the decrement does the same.
        /// </summary>
        public static int[,] GetPrevMap()
        {
            currentMap--;
            if (currentMap == 1)
                return _1x1;
            else if (currentMap == 2)
                return _1x2;
            else if (currentMap == 3)
                return _1x3;
            else if (currentMap == 4)
                return _1x4;
            else if (currentMap == 5)
                return _1x5;
            else if (currentMap == 6)
                return _4x2;
            else if (currentMap == 7)
                return _4x3;
            else if (currentMap == 8)
                return _4x4;
            else { currentMap = 9; return _donut; }
        }


        /// <summary>
        /// Returns how far, and which way, rectA must move along X to stop overlapping rectB; Y
        /// extents are ignored. Example: A at Left 0, width 10 and B at Left 6, width 10 have
        /// centres 5 and 11, distance −6 and minimum 10, so the result is −10 − (−6) = −4, moving A
        /// 4 left.
        /// </summary>
        public static float GetHorizontalIntersectionDepth(Rectangle rectA, Rectangle rectB)
        {
            // Calculate half sizes.
            float halfWidthA = rectA.Width / 2.0f;
            float halfWidthB = rectB.Width / 2.0f;

            // Calculate centers.
            float centerA = rectA.Left + halfWidthA;
            float centerB = rectB.Left + halfWidthB;

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceX = centerA - centerB;
            // Edges that only touch (distance equal to this sum) count as not intersecting, as
            // does a pair of zero-width rectangles.
            float minDistanceX = halfWidthA + halfWidthB;

            // If we are not intersecting at all, return 0.
            if (Math.Abs(distanceX) >= minDistanceX)
                return 0.0f;

            // Calculate and return intersection depths.
            return distanceX > 0 ? (minDistanceX - distanceX) : (-minDistanceX - distanceX);
        }

        /// <summary>
        /// Same calculation on Y using Top and Height. A positive result pushes rectA toward larger
        /// Y, a negative one toward smaller Y, and X extents are ignored.
        /// </summary>
        public static float GetVerticalIntersectionDepth(Rectangle rectA, Rectangle rectB)
        {
            // Calculate half sizes.
            float halfHeightA = rectA.Height / 2.0f;
            float halfHeightB = rectB.Height / 2.0f;

            // Calculate centers.
            float centerA = rectA.Top + halfHeightA;
            float centerB = rectB.Top + halfHeightB;

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceY = centerA - centerB;
            float minDistanceY = halfHeightA + halfHeightB;

            // If we are not intersecting at all, return 0.
            if (Math.Abs(distanceY) >= minDistanceY)
                return 0.0f;

            // Calculate and return intersection depths.
            return distanceY > 0 ? (minDistanceY - distanceY) : (-minDistanceY - distanceY);
        }

        /// <summary>
        /// The result is uniform in [min, max) because NextDouble is in [0, 1). With bounds given
        /// high to low, as in (−10, −50), it still falls between them, in (−50, −10]. Equal bounds
        /// return that value.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return min + (float)Random.NextDouble() * (max - min);
        }
    }
}
