/*
 * An immutable list of nodes plus a table of MetaData; each node's Attributes value indexes that
 * table, or is -1 for none. The main constructor checks that no table entry is null or empty and
 * that no index points past the table. Merge, Transform, Deform and WithoutAttributes build new
 * instances through it. Store and the IReader constructor round-trip the count, the positions, the
 * indices that are set and the table, and Bounds is computed on first use and cached.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

using GrasshopperIO;

using Rhino.Geometry;

namespace Grasshopper2.Types.Graphs
{
  // Nodes are points with optional attributes. 
  // Once a Nodes graph has been created it may not be modified
  // without breaking all invariants. 
  // This is to ensure safe multithreaded execution.

  [IoId("00000000-9d4e-44f0-a646-0c68486e099f")]
  public sealed class Nodes : IStorable, IEquatable<Nodes>
  {
    internal readonly Node[] _nodes;
    internal readonly MetaData[] _attrs;
    /// <summary>
    /// Starts invalid, which marks the box as not yet computed.
    /// </summary>
    private BoundingBox _bounds = BoundingBox.Empty;

    public Nodes(Node[] nodes, MetaData[] attributes)
    {
      // Null arrays become empty ones.
      _nodes = nodes ?? [];
      _attrs = attributes ?? [];

      for (int i = 0; i < _attrs.Length; i++)
      {
        if (_attrs[i].IsNullOrEmpty())
          throw new ArgumentException("Node attribute list may not contain null or empty attributes.");
      }
      // Only the upper bound needs checking, since Node raises any index below -1 to -1.
      for (int i = 0; i < _nodes.Length; i++)
      {
        if (_nodes[i].Attributes >= _attrs.Length)
          throw new ArgumentException("Node attribute index exceeds the provided collection of attributes.");
      }
    }
    public Nodes(IReader reader)
    {
      var count = reader.Integer32("Count");
      if(count == 0)
      {
        _nodes = [];
      }
      else
      {
        _nodes = new Node[count];
        for (int i = 0; i < count; i++)
        {
          var p = reader.Point3d(new Name("p", i));
          var k = new Name("α", i);
          // A missing α entry means the node had no attributes, matching Store, which writes it
          // only for indices of 0 or more.
          var α = reader.HasItem(k) ? reader.Integer32(k) : -1;

          _nodes[i] = new Node(p, α);
        }
      }

      _attrs = reader.StorableArray<MetaData>("Attributes") ?? [];
    }
    public void Store(IWriter writer)
    {
      writer.Integer32("Count", Count);
      for (int i = 0; i < _nodes.Length; i++)
      {
        var n = _nodes[i];
        writer.Point3d(new Name("p", i), n.Location);
        if (n.Attributes >= 0) writer.Integer32(new Name("α", i), n.Attributes);
      }
      // An empty table is not written; reading it back yields an empty table through the ??
      // fallback.
      if (_attrs.Length > 0) writer.StorableArray("Attributes", _attrs);
    }

    /// <summary>
    /// Appends the nodes in b to the nodes in a.
    /// If one of the inputs is null, the non-null input is returned.
    /// If one of the inputs is empty, the other input is returned.
    /// </summary>
    public static Nodes Merge(Nodes a, Nodes b)
    {
      if (a is null) return b;
      if (b is null) return a;
      if (a.Count == 0) return b;
      if (b.Count == 0) return a;

      // Indices from b move past a's table: if a has three entries, a node of b at index 1 becomes
      // 4, while -1 stays -1.
      var shift = a._attrs.Length;
      var shifted = b._nodes.Convert(n => n.Attributes < 0 ? n : n.WithAttributes(n.Attributes + shift));
      var nodes = a._nodes.Append(shifted);
      var attrs = a._attrs.Append(b._attrs);
      return new Nodes(nodes, attrs);
    }

    public int Count => _nodes.Length;
    public BoundingBox Bounds
    {
      get
      {
        var b = _bounds;
        // With no nodes the box stays invalid, so it is rebuilt on each access.
        if(!b.IsValid)
        {
          var nodes = _nodes;
          for (int i = 0; i < nodes.Length; i++)
            b.Union(nodes[i].Location);

          _bounds = b;
        }
        return b;
      }
    }

    public Node this[int index] => _nodes[index];
    /// <summary>
    /// With lookupAttributes false the MetaData is null and the table is not read.
    /// </summary>
    public (Node, MetaData) this[int index, bool lookupAttributes] => lookupAttributes ? (_nodes[index], Attributes(_nodes[index].Attributes)) : (_nodes[index], null);
    /// <summary>
    /// Negative indices resolve to null instead of reading the table.
    /// </summary>
    public MetaData Attributes(int index) => index < 0 ? null : _attrs[index];

    public IEnumerable<Node> Forwards
    {
      get
      {
        for (int i = 0; i < _nodes.Length; i++)
          yield return _nodes[i];
      }
    }
    public IEnumerable<Node> Backwards
    {
      get
      {
        for (int i = _nodes.Length - 1; i >= 0; i--)
          yield return _nodes[i];
      }
    }
    public IEnumerable<(Node, MetaData)> ForwardsWithAttributes
    {
      get
      {
        for (int i = 0; i < _nodes.Length; i++)
          yield return (_nodes[i], Attributes(_nodes[i].Attributes));
      }
    }
    public IEnumerable<(Node, MetaData)> BackwardsWithAttributes
    {
      get
      {
        for (int i = _nodes.Length - 1; i >= 0; i--)
          yield return (_nodes[i], Attributes(_nodes[i].Attributes));
      }
    }
    public Point3d[] ToPointArray()
    {
      return _nodes.Convert(n => n.Location);
    }

    /// <summary>
    /// Returns this same instance.
    /// </summary>
    public Nodes Clean()
    {
      return this;
    }
    public Nodes Transform(Transform transform)
    {
      return new Nodes(_nodes.Convert(n => n.Transform(transform)), _attrs);
    }
    public Nodes Deform(SpaceMorph transform)
    {
      return new Nodes(_nodes.Convert(n => n.Transform(transform)), _attrs);
    }
    public Nodes WithoutAttributes()
    {
      // Locations are unchanged, so the cached bounds carry over to the copy.
      return new Nodes(_nodes.Convert(n => n.WithAttributes(-1)), null) { _bounds = _bounds };
    }

    public override bool Equals(object obj)
    {
      return obj is Nodes nodes && Equals(nodes);
    }
    /// <summary>
    /// Compares nodes pairwise by location and by the MetaData each index resolves to, so
    /// differently laid out tables with the same content still match.
    /// </summary>
    public bool Equals(Nodes other)
    {
      if(other is null) return false;
      if (_nodes.Length != other._nodes.Length) return false;

      for (int i = 0; i < _nodes.Length; i++)
      {
        if (!_nodes[i].Equals(other._nodes[i])) return false;
        if (!MetaData.Equals(Attributes(_nodes[i].Attributes), other.Attributes(other._nodes[i].Attributes))) return false;
      }
      return true;
    }
    /// <summary>
    /// Uses only the count, which equal instances share.
    /// </summary>
    public override int GetHashCode()
    {
      return Count.GetHashCode();
    }
  }
}
