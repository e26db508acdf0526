using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Infinidrill
{
    #region QuadTreeObject Class - the wrapper
    /// <summary>
    /// Wraps instances of an object with the additional data the QuadTree
    /// needs to manage it efficiently.
    /// </summary>
    /// <typeparam name="T">The type of objects being stored</typeparam>
    class QuadTreeObject<T> where T : IQuadStorable
    {
        #region private vars
        private T data;                     // The data that this object represents
        private QuadTreeNode<T> owner;      // The QuadTree node that current owns this object
        #endregion

        #region public properties
        /// <summary>
        /// Returns the data this object wraps
        /// </summary>
        public T Data { get { return data; } private set { data = value; } }

        /// <summary>
        /// Gets and sets the current owner of this object
        /// </summary>
        internal QuadTreeNode<T> Owner { get { return owner; } set { owner = value; } }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data"></param>
        public QuadTreeObject(T data)
        {
            // The wrapped item is also the key in QuadTree's dictionary, so each stored item has
            // exactly one wrapper.
            this.Data = data;
        }
    }
    #endregion

    #region QuadTree Class
    /// <summary>
    /// Represents a linear quadtree. Linear Quad trees are quad trees that are limited to a defined area - so, they don't
    /// accept things that do not fit into their bounds - so the QuadTree top level element must be set to the size of the object(s)
    /// being placed into the tree. They are ideal for 2D environments.
    /// Provides a mechanism to store and retrieve regular .NET CLR objects, indexed by their bounding rect using a tree structure.
    /// The internal declaration is limited to objects that represent IQuadStorable.
    /// The quad trees size that you provide in the constructor corresponds to the root node of the tree - and all subsequent
    /// siblings are subsets of that same space.
    /// To use, simply define a top leve tree (eg one the size of your game level/window) and then use Add() to add objects to it
    /// and GetObjects() to retrieve them from it.
    /// </summary>
    /// <typeparam name="T">The entity stored in the tree - must implement IQuadStorable</typeparam>
    public class QuadTree<T> : ICollection<T>, System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable
    where T : IQuadStorable
    {
        #region Private variables
        private readonly QuadTreeNode<T> quadTreeRoot;							// The root element of the quad tree itself
        private readonly Dictionary<T, QuadTreeObject<T>> m_wrappedDictionary = new Dictionary<T, QuadTreeObject<T>>();
                                                                                // This dictionary is provided so we can check for duplicates (which the quadtree does not do natively)
                                                                                // and also so that we can "reverse lookup" to find the stored quadtree incidence of the object by using
                                                                                // its reference to find the wrapper that has the quadtree related state information.
        #endregion

        #region Constructors
        /// <summary>
        /// Standard Constructor - creates a new instance of the quad tree and sets
        /// the boundaries of the first node of the tree to the size specified.
        /// </summary>
        /// <param name="rect">The bounds of the outer most section of the QuadTree, expressed as an Rect object</param>
        public QuadTree(Rectangle rect)
        {
            // quadTreeRoot is readonly, so the root bounds cannot change after construction.
            // Covering a larger area needs a new tree.
            quadTreeRoot = new QuadTreeNode<T>(rect);
        }

        /// <summary>
        /// Standard Constructor - creates a new instance of the quad tree and sets
        /// the boundaries of the first node of the tree to the size specified.
        /// </summary>
        /// <param name="x">Left co-ordinate of the tree</param>
        /// <param name="y">Top co-ordinate of the tree</param>
        /// <param name="width">Width of the tree area</param>
        /// <param name="height">Height of the tree area</param>
        public QuadTree(int x, int y, int width, int height)
        {
            quadTreeRoot = new QuadTreeNode<T>(new Rectangle(x, y, width, height));
        }
        #endregion

        #region IQuadStorable members
        /// <summary>
        /// Returns the bounding rect of the root node of the tree
        /// </summary>
        public Rectangle QuadRect
        {
            get
            {
                return quadTreeRoot.QuadRect;
            }
        }
        #endregion
        #region Query methods
        /// <summary>
        /// Gets a list of objects that exist within the provided Rect object's bounds
        /// </summary>
        /// <param name="rect">The bounding rect to query for</param>
        /// <returns>A List<T> of objects found by the root node for the provided rect.</returns>
        public List<T> GetObjects(Rectangle rect)
        {
            // Allocates a new list on every call. For per-frame queries, the overload that fills a
            // caller's list avoids this.
            return quadTreeRoot.GetObjects(rect);
        }

        /// <summary>
        /// Gets a list of objects that exist within the provided Rect object's bounds
        /// This is an optimized version of GetObjects() - this one lets you pass in a List<T> to be populated
        /// eliminating the need for the quadtree to create a new list each time.
        /// This is useful if you need to get the list every frame for example as it means the quadtree need't
        /// construct a list every frame (thus saving GC), but you only need to clear the list each frame.
        /// </summary>
        /// <param name="rect">The bounding rect to query for</param>
        /// <param name="results">A List<T> that is populated with all the results. The provided list isn't cleared, and we don't define
        /// the size, this allows you to pass in a list that already has stuff in it and add more to it - but its a good idea to
        /// pass in freshly cleared lists - or to use and clear the same list repeatedly to implement efficient gets.</param>
        public void GetObjects(Rectangle rect, ref List<T> results)
        {
            // Results are appended, never cleared. Reusing the same list without clearing it
            // carries earlier hits into the next query.
            quadTreeRoot.GetObjects(rect, ref results);
        }

        /// <summary>
        /// Gets all objects stored in the tree
        /// </summary>
        /// <returns>A List<T> of all objects in the tree.</returns>
        public List<T> GetAllObjects()
        {
            // Built from the dictionary keys, not by walking the tree. The order therefore follows
            // the dictionary rather than position, and the list is a copy that later adds and
            // removes do not change.
            return new List<T>(m_wrappedDictionary.Keys);
        }
        #endregion

        #region Insert and Move Helpers
        /// <summary>
        /// Moves a given object
        /// </summary>
        /// <param name="item">The object to move - this method will check for its presence before attempting to move it</param>
        /// <returns></returns>
        public bool Move(T item)
        {
            // This check guards the indexer below, which throws KeyNotFoundException for an item
            // that was never added. Untracked items return false and leave the tree untouched.
            if (Contains(item))
            {
                quadTreeRoot.Move(m_wrappedDictionary[item]);
                return true;
            }
            return false;

        }
        #endregion

        #region ICollection Members

        /// <summary>
        /// Adds an object to the Quad Tree
        /// </summary>
        /// <param name="item">The item to add</param>
        public void Add(T item)
        {
            QuadTreeObject<T> wrappedItem = new QuadTreeObject<T>(item);
            // The dictionary is filled before the tree. A duplicate makes Dictionary.Add throw
            // ArgumentException before Insert runs, so the tree never holds the same item twice. A
            // null reference item throws ArgumentNullException here as well.
            m_wrappedDictionary.Add(item, wrappedItem);
            quadTreeRoot.Insert(wrappedItem);
        }

        /// <summary>
        /// Clears the Quad Tree
        /// </summary>
        public void Clear()
        {
            // Both stores are cleared together; clearing only one would leave Count, Contains and
            // GetObjects disagreeing.
            m_wrappedDictionary.Clear();
            quadTreeRoot.Clear();
        }

        /// <summary>
        /// Returns true if the Quad Tree contains the object provided
        /// (uses a Dictionary and simple ref lookup)
        /// </summary>
        /// <param name="item">The object to check existence for</param>
        /// <returns>true/false - true if the object already exists</returns>
        public bool Contains(T item)
        {
            // Uses the dictionary's default comparer for T, so this is a reference check only
            // while T keeps the default Equals and GetHashCode.
            return m_wrappedDictionary.ContainsKey(item);
        }

        /// <summary>
        /// Copies the contents of the tree to an array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Order follows the dictionary. Throws if the array has no room for Count items
            // starting at arrayIndex.
            m_wrappedDictionary.Keys.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Count of all the objects in the tree
        /// </summary>
        public int Count
        {
            get { return m_wrappedDictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes an object from the tree
        /// </summary>
        /// <param name="item">The item to remove</param>
        /// <returns>true/false - true if it existed and was removed successfully</returns>
        public bool Remove(T item)
        {
            if (Contains(item))
            {
                // The wrapper is read from the dictionary here, so the tree delete must run before
                // the entry is removed below.
                quadTreeRoot.Delete(m_wrappedDictionary[item], true);
                m_wrappedDictionary.Remove(item);
                return true;
            }
            return false;
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Creates an IEnumerator object
        /// </summary>
        /// <returns>IEnumerator object</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the dictionary keys directly, so adding or removing items during a
            // foreach throws InvalidOperationException.
            return m_wrappedDictionary.Keys.GetEnumerator();
        }
        #endregion

        #region System.Collections.IEnumerable Members

        /// <summary>
        /// Creates an IEnumerator object
        /// </summary>
        /// <returns>IEnumerator object</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The root quad of the tree
        /// </summary>
        public QuadTreeNode<T> RootQuad
        {
            // This exposes the live root node. Changes made through it bypass the dictionary and
            // are not reflected in Count, Contains or enumeration.
            get { return quadTreeRoot; }
        }

        /// <summary>
        /// The top left child quad of the tree
        /// </summary>
        public QuadTreeNode<T> TopLeftChild
        {
            get { return quadTreeRoot.TopLeftChild; }
        }

        /// <summary>
        /// The top right child quad of the tree
        /// </summary>
        public QuadTreeNode<T> TopRightChild
        {
            get { return quadTreeRoot.TopRightChild; }
        }

        /// <summary>
        /// The bottom left child quad of the tree
        /// </summary>
        public QuadTreeNode<T> BottomLeftChild
        {
            get { return quadTreeRoot.BottomLeftChild; }
        }

        /// <summary>
        /// The bottom right child quad of the tree
        /// </summary>
        public QuadTreeNode<T> BottomRightChild
        {
            get { return quadTreeRoot.BottomRightChild; }
        }
        #endregion
    }
    #endregion
}
