/*
 * Represents one step in an undo history. It holds a Record of actions, its own id, its parent's
 * id and an ordered array of child ids. Links are stored as Guids and resolved through
 * History.Find, so a child id with no matching node is skipped by the enumerators. Index 0 of the
 * child array is the primary child and the rest are secondary branches. The adjustment methods
 * keep each child's ParentId in step with the parent's array, and Store and the reader constructor
 * round-trip the ids and the record.
 */
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Undo.Actions;

namespace Grasshopper.Undo
{
  public sealed class Node
  {
    #region members

    private static readonly Guid[] Empty = [];
    /// <summary>
    /// This array is replaced rather than edited in place by most adjustments, except ReplaceChild
    /// and TryMerge, which overwrite single slots.
    /// </summary>
    private Guid[] _children;

    #endregion

    #region constructors

    /// <summary>
    /// The root has an empty ParentId and a single RootAction record, and IsRoot treats either
    /// condition as marking a root.
    /// </summary>
    internal Node(History history)
    {
      History = history ?? throw new ArgumentNullException(nameof(history));
      Record = new Record((VerbNoun)("History", "Root"), new Action[] { new RootAction() });

      Id = Guid.NewGuid();
      ParentId = Guid.Empty;

      _children = Empty;
    }

    internal Node(History history, Guid parent, Record record)
    {
      // An empty parent id is how roots are recognised, so a non-root node must have a real
      // parent.
      if (parent == Guid.Empty)
        throw new ArgumentException("Parent ID may not be empty.");

      History = history ?? throw new ArgumentNullException(nameof(history));
      Record = record ?? throw new ArgumentNullException(nameof(record));

      Id = Guid.NewGuid();
      ParentId = parent;

      _children = Empty;
    }

    internal Node(History history, IReader reader)
    {
      History = history ?? throw new ArgumentNullException(nameof(history));

      Id = reader.Guid128(nameof(Id));
      ParentId = reader.Guid128(nameof(ParentId));
      // Store writes no child array when the node has no children, so an absent array becomes
      // Empty here.
      _children = reader.GuidArray(nameof(ChildIds)) ?? Empty;
      Record = reader.Storable<Record>(nameof(Record));
    }

    #endregion

    #region serialisation

    internal void Store(IWriter writer)
    {
      writer.Guid128(nameof(Id), Id);
      writer.Guid128(nameof(ParentId), ParentId);
      if (!_children.IsNullOrEmpty())
        writer.GuidArray(nameof(ChildIds), _children);

      writer.Storable(nameof(Record), Record);
    }

    #endregion

    #region ToString
    public override string ToString()
    {
      return $"{Record.State}:{Record.Name} ({Record.Count})";
    }
    #endregion

    #region properties

    internal History History { get; }

    public Record Record { get; private set; }

    public bool IsRoot
    {
      get
      {
        if (ParentId == Guid.Empty)
          return true;

        if (Record.Count == 1 && Record[0] is RootAction)
          return true;

        return false;
      }
    }

    #endregion

    #region hierarchy
    internal Guid Id { get; }
    internal Guid ParentId { get; private set; }

    public Node Parent
    {
      get
      {
        if (ParentId == Guid.Empty)
          return null;

        // A parent id that History cannot resolve yields null, just like a root.
        return History.Find(ParentId);
      }
    }
    public Node ParentIfNotRoot
    {
      get
      {
        var parent = Parent;
        if (parent is null)
          return null;

        if (parent.IsRoot)
          return null;

        return parent;
      }
    }
    internal Guid[] ChildIds => _children ?? Empty;
    /// <summary>
    /// Children missing from History are skipped, so this can yield fewer items than ChildIds
    /// holds.
    /// </summary>
    public IEnumerable<Node> Children
    {
      get
      {
        if (_children.IsNullOrEmpty())
          yield break;

        for (var i = 0; i < _children.Length; i++)
        {
          var child = History.Find(_children[i]);
          if (child is object)
            yield return child;
        }
      }
    }
    public Node PrimaryChild
    {
      get
      {
        if (_children.IsNullOrEmpty())
          return null;

        return History.Find(_children[0]);
      }
    }
    public IEnumerable<Node> SecondaryChildren
    {
      get
      {
        if (_children.IsNullOrEmpty())
          yield break;

        for (var i = 1; i < _children.Length; i++)
        {
          var child = History.Find(_children[i]);
          if (child is object)
            yield return child;
        }
      }
    }
    /// <summary>
    /// Walks breadth first, one generation at a time, so results are grouped by level and exclude
    /// this node. A leaf returns an empty array.
    /// </summary>
    public Node[] AllDescendants()
    {
      if (_children.IsNullOrEmpty())
        return [];

      var all = new List<Node>();
      var front = new List<Node>(){this};

      while (true)
      {
        var next = new List<Node>();
        foreach (var node in front)
          next.AddRange(node.Children);

        front = next;
        if (front.Count == 0)
          break;

        all.AddRange(front);
      }

      return all.ToArray();
    }

    /// <summary>
    /// Counts ancestors reachable through Parent, so a root has depth 0 and its direct children
    /// have depth 1.
    /// </summary>
    public int Depth
    {
      get
      {
        var i = 0;

        var parent = Parent;
        while (parent is object)
        {
          i++;
          parent = parent.Parent;
        }

        return i;
      }
    }

    /// <summary>
    /// The result is a position in the id array, so 0 means primary. It is -1 for null, for no
    /// children, or when no resolved child is the same instance.
    /// </summary>
    public int IndexOf(Node node)
    {
      if (_children.IsNullOrEmpty() || node is null)
        return -1;

      for (var i = 0; i < _children.Length; i++)
      {
        var child = History.Find(_children[i]);
        if (ReferenceEquals(node, child))
          return i;
      }

      return -1;
    }
    public int IndexOf(Record record)
    {
      if (_children.IsNullOrEmpty() || record is null)
        return -1;

      for (var i = 0; i < _children.Length; i++)
      {
        if (ReferenceEquals(History.Find(_children[i])?.Record, record))
          return i;
      }

      return -1;
    }

    public bool IsPrimaryNode(Node node)
    {
      if (_children.IsNullOrEmpty())
        return false;

      // Compares ids directly, so this works even if History cannot resolve the node.
      return node.Id == _children[0];
    }
    public bool IsSecondaryNode(Node node)
    {
      if (!_children.IsNullOrEmpty())
      {
        for (var i = 1; i < _children.Length; i++)
        {
          if (node.Id == _children[i])
            return true;
        }
      }

      return false;
    }

    public bool IsDescendantNode(Node node)
    {
      if (node is null)
        return false;

      // The walk starts at the node's parent, so a node is never reported as its own descendant.
      node = node.Parent;

      while (node is object)
      {
        if (ReferenceEquals(node, this))
          return true;

        node = node.Parent;
      }

      return false;
    }

    /// <summary>
    /// Follows index 0 children down to the end of the primary chain, returning null when this node
    /// has no children.
    /// </summary>
    internal Node YoungestPrimaryDescendant
    {
      get
      {
        var node = PrimaryChild;
        if (node is null)
          return null;

        while (true)
        {
          var child = node.PrimaryChild;
          if (child is null)
            return node;

          node = child;
        }
      }
    }
    /// <summary>
    /// Like YoungestPrimaryDescendant, but it stops before the first Redo record on the primary
    /// chain.
    /// </summary>
    internal Node YoungestPrimaryUndoDescendant
    {
      get
      {
        var node = PrimaryChild;
        if (node is null)
          return null;

        // Cannot return here if first child is itself a redo node. Activities that seek this return
        // cannot use this value to update the cursor.
        if (node.Record.State is State.Redo)
          return null;

        while (true)
        {
          var child = node.PrimaryChild;
          if (child is null)
            return node;

          // We do not want to traverse through a redo sequence
          if (child.Record.State is State.Redo)
            return node;

          node = child;
        }
      }
    }
    #endregion

    #region adjustment
    internal Node AddPrimaryChild(Record record)
    {
      var node = new Node(History, Id, record);

      // Inline activation reduces the need to go back and look things up if the user adds/removes lots of nodes.
      AddPrimaryChild(node);

      return node;
    }
    /// <summary>
    /// A node that is already a child is ignored. Otherwise it goes to index 0, which demotes the
    /// previous primary to the first secondary slot.
    /// </summary>
    internal void AddPrimaryChild(Node node)
    {
      if (node is null)
        return;
      if (IndexOf(node) >= 0)
        return;

      if (_children.IsNullOrEmpty())
      {
        _children = [node.Id];
      }
      else
      {
        _children = _children.Insert(0, node.Id);
      }
      node.ParentId = Id;
    }
    /// <summary>
    /// Ids are appended after existing children, so the current primary child stays primary.
    /// </summary>
    internal void AddSecondaryChildren(IEnumerable<Node> children)
    {
      var body = children.ToArray();
      if (body.IsNullOrEmpty())
        return;

      foreach (var child in body)
        child.ParentId = Id;

      var ids = body.Convert(n => n.Id);
      if (_children.IsNullOrEmpty())
      {
        _children = ids;
      }
      else
      {
        _children = _children.Append(ids);
      }
    }
    internal bool RemoveChild(Node child)
    {
      var index = IndexOf(child);
      if (index < 0)
        return false;

      // Removing index 0 makes the next child the new primary.
      _children = _children.RemoveAt(index);
      child.ParentId = Guid.Empty;
      return true;
    }
    /// <summary>
    /// With no children and a null find, replace simply becomes the only child. Otherwise replace
    /// takes find's slot, keeping its primary or secondary rank, and a null replace removes the
    /// slot.
    /// </summary>
    internal bool ReplaceChild(Node find, Node replace)
    {
      if (_children.IsNullOrEmpty())
      {
        if (find is null && replace is not null)
        {
          _children = [replace.Id];
          replace.ParentId = Id;
          return true;
        }
        return false;
      }

      var index = IndexOf(find);
      if (index < 0)
        return false;

      if (replace is null)
        _children = _children.RemoveAt(index);
      else
      {
        replace.ParentId = Id;
        _children[index] = replace.Id;
      }

      // find is detached only if it still points here.
      if (find.ParentId == Id)
        find.ParentId = Guid.Empty;

      return true;
    }
    internal bool PromoteChild(Record record)
    {
      return PromoteChild(IndexOf(record));
    }
    internal bool PromoteChild(Node node)
    {
      return PromoteChild(IndexOf(node));
    }
    /// <summary>
    /// Index 0 is already primary and -1 means not found, so both return false. For example,
    /// promoting index 2 of [A, B, C] gives [C, A, B].
    /// </summary>
    internal bool PromoteChild(int index)
    {
      if (index <= 0)
        return false;

      var node = _children[index];
      _children = _children.RemoveAt(index);
      _children = _children.Insert(0, node);

      return true;
    }

    /// <summary>
    /// Attempt to fuse a node record with the one below.
    /// </summary>
    /// <returns>True if the fuse succeeded, false otherwise.</returns>
    internal bool TryMerge()
    {
      if (IsRoot)
        return false;

      var child = PrimaryChild;
      if (child is null)
        return false;

      var record = Record.TryMerge(child.Record);
      if (record is null)
        return false;

      // To collapse the 2, we just pull the Record from the child into our own record, and then
      // remove the single child. Child consumed, return true.

      Record = record;
      // The grandchild takes the child's slot 0 and so stays primary. The child's secondary
      // children are then appended after this node's own. For example, [C, S] with C = [G1, G2]
      // becomes [G1, S, G2].
      if (child.ChildIds.Length != 0)
        _children[0] = child.PrimaryChild.Id;
      else
        _children = _children.RemoveAt(0);

      // The child one under must be the continuation of the path, so we shouldn't need to worry about
      // redo lines showing up here.
      if (child.ChildIds.Length > 1)
        _children = ChildIds.Append(child._children.Slice(1, child._children.Length));

      // This modifies child node's parent, and so the child cannot safely enumerate child's children.
      foreach (var grandchild in Children)
        grandchild.ParentId = Id;

      // The consumed child is left with no parent, children or record.
      child.ParentId = Guid.Empty;
      child._children = Empty;
      child.Record = null;

      return true;
    }
    #endregion
  }
}
