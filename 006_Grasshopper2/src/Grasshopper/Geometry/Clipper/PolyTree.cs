using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;

namespace Grasshopper.Geometry.Clipper
{
    /// <summary>
    /// Represents a single polygon in 2D space.
    /// Note that a single polygon may contain a tree of polygons (holes).
    /// Each polygon is aware of its parent and holes (children).
    /// </summary>
    public class Polygon
    {
        private readonly List<Polygon> _children = new List<Polygon>();

        /// <summary>
        /// Initialises a new instance of the <see cref="Polygon"/> class.
        /// </summary>
        /// <param name="polygon">Vertices that make up the individual polygon.</param>
        public Polygon(Polygon parent, int index, JoinType join, EndType end, IEnumerable<IntegerCoordinate> polygon)
        {
            if (polygon == null) throw new ArgumentNullException(nameof(polygon));

            // An array argument is kept as it is, so later writes to that array show up in
            // Vertices. Any other sequence is copied into a new array.
            Vertices = polygon as IntegerCoordinate[];
            if (Vertices == null) Vertices = polygon.ToArray();

            Parent = parent;
            // Index must equal this node's position in the parent's child list, because
            // NextSibling uses it to find the following child.
            Index = index;
            Join = join;
            End = end;
        }

        /// <summary>
        /// Gets the index of this node in the parent hierarchy.
        /// If this value is zero, this instance is probably the root node polygon.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets the join type of this polygon.
        /// </summary>
        public JoinType Join { get; }

        /// <summary>
        /// Gets the end type of this polygon.
        /// </summary>
        public EndType End { get; }

        /// <summary>
        /// Gets the polygon vertices.
        /// </summary>
        public IntegerCoordinate[] Vertices { get; }

        /// <summary>
        /// Gets whether this polygon is a hole (child polygon) or actual polygon (boundary).
        /// </summary>
        public bool IsHole { get { bool result = true; for (var node = Parent; node != null; node = node.Parent) result = !result; return result; } }

        /// <summary>
        /// Gets a boolean which indicates whether the current node is open or, well, closed.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Gets the parent of this node.
        /// </summary>
        public Polygon Parent { get; }

        /// <summary>
        /// Gets the number of children in this node.
        /// </summary>
        public int ChildCount { get { return _children.Count; } }

        /// <summary>
        /// Adds a new child node to this polygon.
        /// Technically, a child node is basically the same as a hole.
        /// </summary>
        /// <param name="polygon">Polygon vertices.</param>
        /// <returns>The newly created instance.</returns>
        public Polygon AddChild(IEnumerable<IntegerCoordinate> polygon)
        {
            // The child inherits Join and End but not IsOpen. Its index is the child count before
            // adding, so children are numbered 0, 1, 2 in order.
            var newNode = new Polygon(this, this.ChildCount, Join, End, polygon);
            _children.Add(newNode);
            return newNode;
        }

        /// <summary>
        /// Gets the next adjacent node from this instance.
        /// This function uses depth-first topological ordering.
        /// </summary>
        public Polygon NextNode()
        {
            // This is a pre-order walk: the first child if there is one, otherwise the next
            // sibling at this level or further up. It returns null after the last node.
            if (this.ChildCount == 0)
                return this.NextSibling();

            return _children[0];
        }

        /// <summary>
        /// Gets the next sibling from this node.
        /// </summary>
        public Polygon NextSibling()
        {
            if (Parent == null) return null;

            // The last child continues with its parent's next sibling. A node without a parent
            // ends the walk with null.
            if (this.Index == Parent.ChildCount - 1)
                return Parent.NextSibling();

            return Parent._children[Index + 1];
        }

        /// <summary>
        /// Enumerates all the child nodes of this polygon.
        /// </summary>
        public IEnumerable<Polygon> Children { get { return _children; } }

        /// <summary>
        /// Returns all nodes for the current hierarchy.
        /// </summary>
        public IEnumerable<Polygon> Hierarchy
        {
            get
            {
                // Each node is yielded before its descendants, in the same order NextNode follows.
                // Iterators nest one level per tree level.
                yield return this;

                foreach (Polygon child in _children)
                foreach (Polygon item in child.Hierarchy)
                    yield return item;
            }
        }
    }

    /// <summary>
    /// Represents a polygon tree structure.
    /// The difference between a Polygon Tree and a
    /// Polygon is that PolyTree is the root node of a Polygon structure.
    /// </summary>
    public class PolyTree : Polygon
    {
        private readonly List<Polygon> _polynodes = new List<Polygon>();

        /// <summary>
        /// Initialises a new instance of the <see cref="PolyTree"/> class.
        /// </summary>
        public PolyTree() : base(null, 0, JoinType.Round, EndType.ClosedLine, new IntegerCoordinate[0]) { }

        /// <summary>
        /// Obsolete; does nothing.
        /// </summary>
        [Obsolete]
        public void Clear() {}

        /// <summary>
        /// Returns the first polygon child.
        /// </summary>
        public Polygon GetFirst() => Children.FirstOrDefault();

        /// <summary>
        /// Gets the total number of objects; always zero.
        /// </summary>
        public int Total { get { return 0; } }
    }
}
