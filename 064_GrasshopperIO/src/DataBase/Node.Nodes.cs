/*
 * Builds and navigates the child nodes of a tree. New children are always created through
 * EmitNode, which sets the parent link and hooks the child into this node's hash invalidation.
 * AddNode copies a node through EmitNode, and AddSerialisedNode attaches raw bytes that are parsed
 * only when the child is first inspected. Navigation covers comma-separated paths, ancestor and
 * descendant searches by name or predicate, exact name chains up or down, and a visitor that
 * passes a token from each node to its items and children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    public int NodeCount
    {
      get
      {
        if (SafeNodes == null) return 0;
        return SafeNodes.Count;
      }
    }
    public IEnumerable<Node> Nodes
    {
      get
      {
        if (SafeNodes == null) return Array.Empty<Node>();
        return SafeNodes.Items;
      }
    }
    public bool HasNode(Name name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (SafeNodes == null) return false;
      return SafeNodes.Contains(name);
    }
    public Node FindNode(Name name)
    {
      if (name == null) throw new ArgumentNullException("name");

      return SafeNodes?[name];
    }
    public void AddNode(Node node)
    {
      if (node == null) throw new ArgumentNullException("node");

      // The copy is built through EmitNode so it gets this node as parent. The source node stays
      // where it was, but its Item instances are added to the copy as they are.
      var branch = EmitNode(node.Name);
      foreach (var item in node.Items)
        branch.AddItem(item);
      foreach (var child in node.Nodes)
        branch.AddNode(child);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void AddSerialisedNode(byte[] bytes)
    {
      if (bytes == null || bytes.Length == 0) throw new ArgumentNullException("bytes");

      Name name;
      try
      {
        using (var stream = new MemoryStream(bytes))
        using (var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: false))
        {
          // Only the header is parsed, to learn the name: the version byte is checked, then the
          // label and index are read. The remaining bytes stay unparsed until the child's items or
          // nodes are first accessed.
          _ = ReadSpec(reader);
          name = new Name(reader.ReadString(), reader.ReadInt32());
        }
      }
      catch (Exception e)
      {
        throw new ArgumentException("The bytes do not start with a valid node header.", nameof(bytes), e);
      }

      var branch = EmitNode(name);
      branch._serialised = bytes;
    }

    public Node EmitNode(Name name)
    {
      if (name == null) throw new ArgumentNullException("name");

      EnsureNodeCollection();

      // The child's hash-clearing callback points at this node, so an edit deep in the tree clears
      // every cached hash up to the root.
      var node = new Node(this, name) { _wipeHash = WipeHash };
      SafeNodes.Add(node);

      WipeHash();
      return node;
    }
    public void RemoveNode(Name name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (SafeNodes != null && SafeNodes.RemoveName(name))
        WipeHash();
    }
    public Node Select(string path)
    {
      if (NodeCount == 0) return null;

      // For example, "a, b" finds child a by its trimmed name and then selects b below it. A path
      // starting with a comma is rejected.
      var split = path.IndexOf(',');
      if (split == 0) throw new ArgumentException("Node path may not contain empty names.");

      var topname = path;
      if (split > 0)
      {
        topname = path.Substring(0, split);
        path = path.Substring(split + 1);
      }

      var node = FindNode(topname.Trim());
      if (node == null) return null;

      if (split > 0)
        return node.Select(path);

      return node;
    }

    public IEnumerable<Node> FindParents(Name name)
    {
      // Yields matching ancestors lazily, nearest first, never including this node.
      var parent = Parent;
      while (parent != null)
      {
        if (parent.Name == name)
          yield return parent;

        parent = parent.Parent;
      }
    }
    public IEnumerable<Node> FindParents(Predicate<Name> predicate)
    {
      var parent = Parent;
      while (parent != null)
      {
        if (predicate(parent.Name))
          yield return parent;

        parent = parent.Parent;
      }
    }
    public IEnumerable<Node> FindChildren(Name name)
    {
      // Searches breadth-first over all descendants, excluding this node, so shallower matches
      // come first.
      var queue = new Queue<Node>();

      if (NodeCount > 0)
      {
        for (var i = 0; i < SafeNodes.Count; i++)
          queue.Enqueue(SafeNodes[i]);
      }

      while (queue.Count > 0)
      {
        var node = queue.Dequeue();

        if (node.Name == name)
          yield return node;

        if (node.NodeCount > 0)
        {
          for (var i = 0; i < node.SafeNodes.Count; i++)
            queue.Enqueue(node.SafeNodes[i]);
        }
      }
    }
    public IEnumerable<Node> FindChildren(Predicate<Name> predicate)
    {
      var queue = new Queue<Node>();

      if (NodeCount > 0)
      {
        for (var i = 0; i < SafeNodes.Count; i++)
          queue.Enqueue(SafeNodes[i]);
      }

      while (queue.Count > 0)
      {
        var node = queue.Dequeue();

        if (predicate(node.Name))
          yield return node;

        if (node.NodeCount > 0)
        {
          for (var i = 0; i < node.SafeNodes.Count; i++)
            queue.Enqueue(node.SafeNodes[i]);
        }
      }
    }
    public Node TryFindParent(params Name[] path)
    {
      var node = this;

      // path[0] must name the parent, path[1] the grandparent, and so on; an empty path or any
      // mismatch gives null.
      for (int i = 0; i < path.Length; i++)
      {
        var nextnode = node.Parent;
        if (nextnode is null) return null;
        if (nextnode.Name != path[i]) return null;
        if (i == path.Length - 1) return nextnode;

        node = nextnode;
      }

      return null;
    }
    public Node TryFindChild(params Name[] path)
    {
      Node node = this;

      for (int i = 0; i < path.Length; i++)
      {
        if (node.NodeCount == 0) return null;

        bool found = false;
        // Only the first child with each name is followed; a later sibling with the same name is
        // never searched.
        for (int j = 0; j < node.NodeCount; j++)
        {
          var nextnode = node.SafeNodes[j];
          if (nextnode.Name == path[i])
          {
            if (i == path.Length - 1) return nextnode;
            found = true;
            node = nextnode;
            break;
          }
        }

        if (!found)
          break;
      }

      return null;
    }
    public void EnumerateAndExecute(object incomingToken = null, NodeMethod nodeMethod = null, ItemMethod itemMethod = null)
    {
      object o = null;
      if (nodeMethod != null)
      {
        // Returning false skips this node's items and its whole subtree. The token it outputs, not
        // the incoming one, goes to the items and children, so without a node method they all
        // receive null.
        if (!nodeMethod(this, incomingToken, out o))
          return;
      }
      if (itemMethod != null && ItemCount > 0)
      {
        foreach (var item in Items)
          itemMethod(item, o);
      }
      if (NodeCount > 0)
      {
        foreach (var node in Nodes)
          node.EnumerateAndExecute(o, nodeMethod, itemMethod);
      }
    }
  }
}
