/*
 * Holds one square tile of the world: grid coordinates, a name, a size-by-size array of pooled
 * Land nodes, change and visibility flags, and public links to its four neighbouring chunks. The
 * neighbour fields start null and are left for the caller to wire up.
 */
using System.Collections.Generic;

namespace Infinidrill
{
    public class Chunk
    {
        int _x;
        int _y;

        string _name;
        Pool<Land>.Node[,] _blocks;
        int _size;

        bool _hasChanges = false;
        public bool _inView = false;

        public Chunk top;
        public Chunk bottom;
        public Chunk left;
        public Chunk right;

        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Pool<Land>.Node[,] Blocks
        {
            get { return _blocks; }
            set { _blocks = value; }
        }

        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public bool HasChanges
        {
            get { return _hasChanges; }
            set { _hasChanges = value; }
        }

        public Chunk(int x, int y, int size, string name, bool isInView = false)
        {
            this._x = x;
            this._y = y;
            this._name = name;
            this._inView = isInView;
            this._blocks = new Pool<Land>.Node[size, size];
        }

        /// <summary>
        /// Scans the list in order, comparing by Name and not by reference, so two different chunks
        /// with the same name count as a match. Returns the first matching index, or -1 when there
        /// is no match or the list is empty.
        /// </summary>
        public int IsInList(List<Chunk> list)
        {
            for(int i=0; i<list.Count; i++)
            {
                if (list[i].Name == _name)
                    return i;
            }
            return -1;
        }
    }
}
