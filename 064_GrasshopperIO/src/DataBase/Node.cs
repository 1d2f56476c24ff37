/*
 * Defines a node's name, its parent link and its lazily created state, plus factory methods for
 * root nodes.
 */
using System;
using System.Numerics;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    /// <summary>
    /// Pending raw bytes; while set, they stand for the node's content in place of the item and
    /// child lists.
    /// </summary>
    byte[] _serialised;
    NamedList<Item> _items;
    NamedList<Node> _nodes;
    int _hash;
    Action _wipeHash;

    public static Node Create()
    {
      return new Node(null, Name.Empty);
    }
    public static Node Create(Name name)
    {
      return new Node(null, name);
    }
    public static Node Create(Name name, IStorable content)
    {
      // The root stays unnamed, and the content goes under a child called name, or into the root
      // itself when name is null.
      var node = new Node(null, Name.Empty);
      node.Storable(name, content);
      return node;
    }

    internal Node(Node parent, Name name)
    {
      Parent = parent;
      Name = name ?? throw new ArgumentNullException("name");
    }

    public Name Name { get; private set; }
    Node Parent { get; set; }

    public void Clear()
    {
      _serialised = null;
      _items = null;
      _nodes = null;
      WipeHash();
    }

    public override string ToString()
    {
      return string.Format("{0} (nodes:{1}, items:{2})", Name, NodeCount, ItemCount);
    }

    public string Topology
    {
      get
      {
        if (NodeCount == 0)
          return Name.ToString();

        var topologies = new string[NodeCount];
        for (var i = 0; i < NodeCount; i++)
          topologies[i] = SafeNodes[i].Topology;

        // For example, a root r with children a and b, where a has child c, gives r{a{c}, b}.
        return Name?.ToString() + "{" + string.Join(", ", topologies) + "}";
      }
    }
  }
}
