/*
 * Builds a tree from a set of paths, with one node per distinct prefix. The root node holds no
 * path of its own. Each level below it holds prefixes that are one element longer than the level
 * above. Insert walks down from the root, creating missing intermediate nodes and marking the node
 * that exactly matches the inserted path as Leaf. Children are kept sorted, so AllNodes yields a
 * depth-first, pre-order walk in path order. The diagram properties and ResolveColour let callers
 * colour leaves and then average those colours up the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;


namespace Grasshopper2.Data
{
  public sealed class PathNode : IEquatable<PathNode>, IComparable<PathNode>
  {
    #region fields

    /// <summary>
    /// Kept sorted by AddChild, so the indexer and AllNodes see children in ascending path order.
    /// </summary>
    private readonly List<PathNode> _children = new List<PathNode>();

    #endregion

    #region (de)construction

    /// <summary>
    /// Construct a new root node.
    /// </summary>
    public PathNode()
    {
      // The root's Path is never compared during Insert; root children are matched on their first
      // element instead.
      this.Root = true;
      this.Leaf = false;
      this.Path = Path.Zero;
    }

    /// <summary>
    /// Construct an internal node at the specified sub-path.
    /// </summary>
    public PathNode(Path partialPath)
    {
      this.Root = false;
      this.Leaf = false;
      this.Path = partialPath ?? throw new ArgumentNullException(nameof(partialPath));
    }

    #endregion

    #region properties

    public bool Root { get; }

    /// <summary>
    /// True iff the node was specifically inserted.
    /// Otherwise the node was implied by the insertion of one of its children.
    /// </summary>
    public bool Leaf { get; private set; }

    /// <summary>
    /// The partial path represented by this node.
    /// </summary>
    public Path Path { get; }

    /// <summary>
    /// The number of children immediately below this node.
    /// </summary>
    public int Count => _children.Count;

    /// <summary>
    /// Retrieve a child by index.
    /// </summary>
    /// <exception cref="IndexOutOfRangeException">index is less than zero or greater than or equal to the <see cref="Count"/>.</exception>
    public PathNode this[int index] => _children[index];

    #endregion

    #region methods

    /// <summary>
    /// Insert a path into the hierarchy.
    /// </summary>
    public void Insert(Path fullPath)
    {
      if (fullPath is null) { throw new ArgumentNullException(nameof(fullPath)); }

      // The root matches children on the first element only, because its own Path has no prefix
      // relation to the inserted paths. For example, inserting {0;1;2} into an empty tree creates
      // {0}, then {0;1}, then {0;1;2}, and only the last of these is marked Leaf.
      if (this.Root)
      {
        foreach (var child in _children)
        {
          if (child.Path[0] != fullPath[0]) { continue; }

          child.Insert(fullPath);
          return;
        }

        var next = new PathNode(fullPath.SubPath(0, 1));
        next.Insert(fullPath);
        this.AddChild(next);
      }
      else
      {
        // A path can reach an existing intermediate node, which then becomes a Leaf as well;
        // inserting the same path twice just sets the flag again.
        if (fullPath == this.Path)
        {
          // Found it!
          Leaf = true;
          return;
        }

        if (fullPath.Length <= this.Path.Length)
        {
          throw new InvalidOperationException($"Path '{fullPath}' should not have been inserted into the '{this.Path}' node.");
        }

        if (!fullPath.StartsWith(this.Path))
        {
          throw new InvalidOperationException($"Path '{fullPath}' should not have been inserted into the '{this.Path}' node.");
        }

        // The child key is this node's prefix extended by exactly one element of the inserted
        // path, so each level grows by one element.
        var partial = fullPath.SubPath(0, this.Path.Length + 1);
        foreach (var child in _children)
        {
          if (child.Path != partial) { continue; }

          child.Insert(fullPath);
          return;
        }

        var next = new PathNode(partial);
        next.Insert(fullPath);
        this.AddChild(next);
      }
    }

    private void AddChild(PathNode node)
    {
      // Appending is enough when the new node sorts after the current last child; otherwise the
      // list is re-sorted through CompareTo so the order stays ascending.
      if (_children.Count == 0)
      {
        _children.Add(node);
        return;
      }

      if (_children.Last().Path < node.Path)
      {
        _children.Add(node);
        return;
      }

      _children.Add(node);
      _children.Sort();
    }

    public IEnumerable<PathNode> AllNodes
    {
      get
      {
        // Pre-order walk: the node comes first, then each child's subtree in sorted order. The
        // root is included.
        yield return this;

        foreach (var child in _children)
        {
          foreach (var all in child.AllNodes)
          {
            yield return all;
          }
        }
      }
    }

    public override bool Equals(object obj)
    {
      if (obj is not PathNode other) { return false; }

      return Equals(other);
    }

    public bool Equals(PathNode other)
    {
      if (other is null) { return false; }

      // All root nodes are equal to each other and unequal to every non-root node; non-root nodes
      // compare by Path alone, whatever their children or Leaf flag.
      return this.Root == other.Root
        && this.Path == other.Path;
    }

    public override string ToString()
    {
      if (this.Root) { return "Root"; }

      return $"{this.Path} +{Count}";
    }
    #endregion

    public override int GetHashCode()
    {
      // Matches Equals: every root hashes to the same value, and non-root nodes hash by their
      // Path.
      if (Root) { return 0; }

      return Path.GetHashCode();
    }

    #region IComparable

    public int CompareTo(PathNode other)
    {
      // The root sorts before every non-root node, and non-root nodes order by Path.
      if (this.Root)
      {
        if (!other.Root) { return -1; }
        return 0;
      }

      if (other.Root) { return 1;}

      return this.Path.CompareTo(other.Path);
    }

    #endregion



    #region analysis

    public global::Eto.Drawing.Color DiagramColour { get; set; }
    public Curve DiagramCurve { get; set; }
    public TextDot DiagramDot { get; set; }

    /// <summary>
    /// Works post-order: each child resolves first, and then this node averages its children's R, G
    /// and B. Leaf nodes keep a colour assigned from outside, even if they have children. Alpha is
    /// always set to 1.
    /// </summary>
    public void ResolveColour()
    {
      float r = 0;
      float g = 0;
      float b = 0;

      foreach (var child in _children)
      {
        child.ResolveColour();

        var col = child.DiagramColour;
        r += col.R;
        g += col.G;
        b += col.B;
      }

      r /= Count;
      g /= Count;
      b /= Count;

      if (!Leaf)
      {
        this.DiagramColour = new global::Eto.Drawing.Color(r, g, b, 1.0F);
      }

    }

    #endregion
  }
}
