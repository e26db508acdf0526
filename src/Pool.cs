using System.Collections.Generic;

namespace Infinidrill
{
    /// <summary>
    /// A set of preallocated items handed out as Nodes and given back, so that chunks loading and
    /// unloading reuse their blocks instead of allocating new ones.
    /// </summary>
    public class Pool<T> where T : new()
    {
        /// <summary>
        /// A pooled item; InUse is true from Get until Release.
        /// </summary>
        public class Node
        {
            public T Item;
            public bool InUse { get; internal set; }
        }

        Stack<Node> free = new Stack<Node>();

        /// <summary>
        /// Makes howMany more items ready to hand out.
        /// </summary>
        public void Allocate(int howMany)
        {
            for (int i = 0; i < howMany; i++)
                free.Push(new Node { Item = new T() });
        }

        /// <summary>
        /// Hands out a free node. An empty pool grows by one rather than failing.
        /// </summary>
        public Node Get()
        {
            if (free.Count == 0)
                Allocate(1);
            Node node = free.Pop();
            node.InUse = true;
            return node;
        }

        /// <summary>
        /// Gives a node back; releasing one twice is ignored.
        /// </summary>
        public void Release(Node node)
        {
            if (node == null || !node.InUse)
                return;
            node.InUse = false;
            free.Push(node);
        }
    }
}
