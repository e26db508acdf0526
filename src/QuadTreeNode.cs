using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Infinidrill
{
    /// <summary>
    /// A node of a region quad tree. Each object is kept in the smallest node whose QuadRect holds
    /// its Rect; children are made when an object fits in one and are pruned when left empty.
    /// Nodes narrower or shorter than MinSize * 2 do not split, which bounds the depth. Objects
    /// that do not fit the root stay in the root.
    /// </summary>
    /// <typeparam name="T">The type of objects being stored</typeparam>
    public class QuadTreeNode<T> where T : IQuadStorable
    {
        /// <summary>
        /// Smallest side a child node may have.
        /// </summary>
        public const int MinSize = 512;

        readonly Rectangle rect;
        readonly QuadTreeNode<T> parent;
        List<QuadTreeObject<T>> objects;
        // Children in the order top left, top right, bottom left, bottom right; any may be null.
        readonly QuadTreeNode<T>[] children = new QuadTreeNode<T>[4];

        /// <summary>
        /// Creates a root node covering rect.
        /// </summary>
        public QuadTreeNode(Rectangle rect)
        {
            this.rect = rect;
        }

        QuadTreeNode(QuadTreeNode<T> parent, Rectangle rect)
        {
            this.parent = parent;
            this.rect = rect;
        }

        /// <summary>
        /// The area this node covers.
        /// </summary>
        public Rectangle QuadRect
        {
            get { return rect; }
        }

        public QuadTreeNode<T> TopLeftChild { get { return children[0]; } }
        public QuadTreeNode<T> TopRightChild { get { return children[1]; } }
        public QuadTreeNode<T> BottomLeftChild { get { return children[2]; } }
        public QuadTreeNode<T> BottomRightChild { get { return children[3]; } }

        /// <summary>
        /// Every object in this node and below whose Rect intersects rect.
        /// </summary>
        public List<T> GetObjects(Rectangle rect)
        {
            List<T> results = new List<T>();
            GetObjects(rect, ref results);
            return results;
        }

        /// <summary>
        /// Appends to results every object in this node and below whose Rect intersects rect.
        /// </summary>
        public void GetObjects(Rectangle rect, ref List<T> results)
        {
            if (objects != null)
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    if (objects[i].Data.Rect.Intersects(rect))
                        results.Add(objects[i].Data);
                }
            }
            for (int i = 0; i < 4; i++)
            {
                if (children[i] != null && children[i].rect.Intersects(rect))
                    children[i].GetObjects(rect, ref results);
            }
        }

        /// <summary>
        /// Stores item in the smallest node at or below this one that holds it.
        /// </summary>
        internal void Insert(QuadTreeObject<T> item)
        {
            Rectangle itemRect = item.Data.Rect;
            QuadTreeNode<T> node = this;
            while (true)
            {
                int quadrant = node.QuadrantOf(itemRect);
                if (quadrant < 0)
                    break;
                if (node.children[quadrant] == null)
                    node.children[quadrant] = new QuadTreeNode<T>(node, node.QuadrantRect(quadrant));
                node = node.children[quadrant];
            }
            if (node.objects == null)
                node.objects = new List<QuadTreeObject<T>>();
            node.objects.Add(item);
            item.Owner = node;
        }

        /// <summary>
        /// Takes item out of the node that owns it; with clean, nodes left empty are pruned.
        /// </summary>
        internal void Delete(QuadTreeObject<T> item, bool clean)
        {
            QuadTreeNode<T> owner = item.Owner;
            if (owner == null)
                return;
            owner.objects.Remove(item);
            item.Owner = null;
            if (clean)
                owner.Prune();
        }

        /// <summary>
        /// Puts item back in the smallest node that holds its current Rect.
        /// </summary>
        internal void Move(QuadTreeObject<T> item)
        {
            QuadTreeNode<T> owner = item.Owner;
            if (owner == null)
            {
                Insert(item);
                return;
            }
            owner.objects.Remove(item);
            QuadTreeNode<T> node = owner;
            while (node.parent != null && !node.rect.Contains(item.Data.Rect))
                node = node.parent;
            node.Insert(item);
            owner.Prune();
        }

        /// <summary>
        /// Empties this node and drops its children.
        /// </summary>
        internal void Clear()
        {
            if (objects != null)
            {
                foreach (QuadTreeObject<T> item in objects)
                    item.Owner = null;
                objects.Clear();
            }
            for (int i = 0; i < 4; i++)
            {
                if (children[i] != null)
                    children[i].Clear();
                children[i] = null;
            }
        }

        /// <summary>
        /// Removes this node, and then its parents, while they hold nothing.
        /// </summary>
        void Prune()
        {
            QuadTreeNode<T> node = this;
            while (node.parent != null && node.IsEmpty())
            {
                QuadTreeNode<T>[] siblings = node.parent.children;
                for (int i = 0; i < 4; i++)
                {
                    if (siblings[i] == node)
                        siblings[i] = null;
                }
                node = node.parent;
            }
        }

        bool IsEmpty()
        {
            if (objects != null && objects.Count > 0)
                return false;
            return children[0] == null && children[1] == null && children[2] == null && children[3] == null;
        }

        /// <summary>
        /// The quadrant (0..3) wholly holding r, or -1 if none does or this node may not split.
        /// </summary>
        int QuadrantOf(Rectangle r)
        {
            if (rect.Width < MinSize * 2 || rect.Height < MinSize * 2)
                return -1;
            int middleX = rect.X + rect.Width / 2;
            int middleY = rect.Y + rect.Height / 2;
            int column = (r.X >= middleX && r.Right <= rect.Right) ? 1 : (r.X >= rect.X && r.Right <= middleX) ? 0 : -1;
            int row = (r.Y >= middleY && r.Bottom <= rect.Bottom) ? 1 : (r.Y >= rect.Y && r.Bottom <= middleY) ? 0 : -1;
            if (column < 0 || row < 0)
                return -1;
            return row * 2 + column;
        }

        Rectangle QuadrantRect(int quadrant)
        {
            int halfWidth = rect.Width / 2;
            int halfHeight = rect.Height / 2;
            bool right = quadrant == 1 || quadrant == 3;
            bool bottom = quadrant >= 2;
            return new Rectangle(
                right ? rect.X + halfWidth : rect.X,
                bottom ? rect.Y + halfHeight : rect.Y,
                right ? rect.Width - halfWidth : halfWidth,
                bottom ? rect.Height - halfHeight : halfHeight);
        }
    }
}
