using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Forms;

using GrasshopperIO;

using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.ErrorFeedback;
using Grasshopper.Undo.Actions;
using DB = GrasshopperIO.DataBase;

namespace Grasshopper.Undo
{
  /// <summary>
  /// Represents the undo/redo history of a Grasshopper document.
  /// </summary>
  [IoId("00000000-4a34-4f65-83ba-480c30841fb4")]
  public class History : IStorable
  {
    #region events
    /// <summary>
    /// Occurs when the document has undone an action.
    /// </summary>
    public event EventHandler<UndoEventArgs> Undone;

    /// <summary>
    /// Occurs when the document has redone an action.
    /// </summary>
    public event EventHandler<UndoEventArgs> Redone;

    /// <summary>
    /// Occurs whenever a modification is performed.
    /// </summary>
    public event EventHandler<UndoEventArgs> Modified;

    /// <summary>
    /// Occurs when an action has been manually added to the undo history without being performed.
    /// </summary>
    public event EventHandler<UndoNodeEventArgs> NodeAdded;

    /// <summary>
    /// Occurs when an action has been manually removed from the undo history without being undone.
    /// </summary>
    public event EventHandler<UndoNodeEventArgs> NodeRemoved;

    /// <summary>
    /// Occurs when an action has been manually merged with its parent in the undo history without being undone.
    /// </summary>
    public event EventHandler<UndoNodeEventArgs> NodeMerged;

    /// <summary>
    /// Occurs when one or more nodes have been repositioned within the history without performing any actions.
    /// </summary>
    public event EventHandler<UndoNodeMovedEventArgs> NodeMoved;
  
    private void OnUndone()
    {
      Undone?.Invoke(this, new UndoEventArgs(this));
    }
    private void OnRedone()
    {
      Redone?.Invoke(this, new UndoEventArgs(this));
    }
    private void OnAdded(Node node)
    {
      NodeAdded?.Invoke(this, new UndoNodeEventArgs(this, node));
      Modified?.Invoke(this, new UndoEventArgs(this));
    }
    private void OnRemoved(Node node)
    {
      NodeRemoved?.Invoke(this, new UndoNodeEventArgs(this, node));
      Modified?.Invoke(this, new UndoEventArgs(this));
    }
    private void OnMerged(Node node)
    {
      NodeMerged?.Invoke(this, new UndoNodeEventArgs(this, node));
      Modified?.Invoke(this, new UndoEventArgs(this));
    }
    private void OnMoved(Node[] nodes, Node oldParent, Node newParent)
    {
      NodeMoved?.Invoke(this, new UndoNodeMovedEventArgs(this, nodes, oldParent, newParent));
      Modified?.Invoke(this, new UndoEventArgs(this));
    }
    #endregion
    #region fields
    private readonly object _lock = new object();
    private readonly Dictionary<Guid, Node> _map = new Dictionary<Guid, Node>();

    private (Guid, Node) _lastResult;
    #endregion
    #region ctor
    internal History(Document doc)
    {
      Document = doc ?? throw new ArgumentNullException(nameof(doc));
      Root = new Node(this);
      _map.Add(Root.Id, Root);
    }
    internal History(IReader reader)
    {
      // This overload only exists to fail; deserialisation needs a Document to bind the history
      // to.
      throw new Exception
      (
        $"You must use the '{nameof(History)}(Document, IReader)' constructor to successfully deserialise an " +
        $"{nameof(History)} instance."
      );
    }
    internal History(Document doc, IReader reader)
    {
      Document = doc ?? throw new ArgumentNullException(nameof(doc));

      try
      {
        DB.Value root = reader.FindItem("Root");
        if (root == null) return;
        if (root.Type != DB.Value.Tag.Guid128) return;
        Guid rootId = root.GetGuid;

        // Nodes are read as "node" 0, 1, 2 and so on, stopping at the first missing index. Node
        // numbering must therefore be gapless, which Store guarantees by writing indices in
        // sequence.
        for (int i = 0; i < int.MaxValue; i++)
        {
          IReader r = reader.FindReader(new Name("node", i));
          if (r == null) return;

          Node node = new Node(this, r);
          _map.Add(node.Id, node);

          // The root is matched by the stored Guid. If no node matches, or reading throws, the
          // finally block starts a fresh tree and discards all loaded nodes, so a partial history
          // is never kept without its root.
          if (node.Id == rootId) Root = node;
        }
      }
      finally
      {
        if(Root == null)
        {
          Root = new Node(this);
          _map.Clear();
          _map.Add(Root.Id, Root);
        }

        // This runs in finally so FirstUndo and FirstRedo are valid even when loading failed or
        // stopped early.
        UpdateFirstFields();
      }
    }
    #endregion
    #region IStorable API
    /// <summary>
    /// Writes the history tree to the specified writer.
    /// </summary>
    public void Store(IWriter writer)
    {
      int i = 0;
      // The root Id is written separately so loading can identify the root regardless of where it
      // falls among the enumerated nodes.
      writer.Guid128("Root", Root.Id);
      foreach(Node node in _map.Values)
      {
        IWriter w = writer.CreateWriter(new Name("node", i++));
        node.Store(w);
      }
    }
    #endregion
    #region public API
    /// <summary>
    /// Gets the Grasshopper document associated with this <see cref="History" /> instance.
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Gets the root node of the history tree. The root node represents the original non-existance of the Grasshopper
    /// document. The root node has no actions.
    /// </summary>
    public Node Root { get; }

    /// <summary>
    /// Gets a value indicating whether the history is empty.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        if (Root.ChildIds.Length == 0) return true;
        return false;

      }
    }

    internal Node Find(Guid id)
    {
      // A one-entry cache for repeated lookups of the same Id. Entries are removed from _map
      // without clearing it, so a removed node can still be returned while it remains the last
      // result.
      if (id == _lastResult.Item1) return _lastResult.Item2;
      if (_map.TryGetValue(id, out Node node))
      {
        _lastResult = (id, node);
        return node;
      }
      return null;
    }

    /// <summary>
    /// Gets the first node to undo, or null.<para />
    /// The first record to undo is the first child of the root node that isn't set to be redone,
    /// as well as the last primary descendant of that node.<para />
    /// <para />
    /// In a history w/o any redone records, the first record to undo is the last record.
    /// </summary>
    public Node FirstUndo { get; private set; }

    /// <summary>
    /// Gets the first node to redo or null.<para />
    /// <para />
    /// The first record to redo is either the first child of the root node, or the first child of
    /// the first undo record.
    /// </summary>
    public Node FirstRedo { get; private set; }

    /// <summary>
    /// Rebuilds FirstUndo and FirstRedo from the primary chain. Walking from Root, the last
    /// consecutive undo-state node is FirstUndo and its primary child is FirstRedo. If the first
    /// node is already in redo state, FirstUndo stays null.
    /// </summary>
    private void UpdateFirstFields()
    {
      lock (_lock)
      {
        FirstUndo = null;
        FirstRedo = null;

        Node first = Root.PrimaryChild;
        if (first == null) return;

        if (first.Record.State == State.Redo)
        {
          FirstRedo = first;
          return;
        }

        FirstUndo = first;
        while (true)
        {
          Node child = FirstUndo.PrimaryChild;
          if (child == null) return;

          if (child.Record.State == State.Undo)
          {
            FirstUndo = child;
            continue;
          }

          break;
        }
        FirstRedo = FirstUndo.PrimaryChild;
      }
    }

    /// <summary>
    /// Returns the central undo sequence, moving in the one-to-be-undone direction.
    /// </summary>
    public IEnumerable<Node> CentralUndoSequence
    {
      get
      {
        // The walk stops before Root because Root has no parent, so Root is never yielded.
        for (Node node = FirstUndo; node?.Parent != null; node = node.Parent)
        {
          yield return node;
        }
      }
    }

    /// <summary>
    /// Returns the central redo sequence, moving in the one-to-be-redone direction.
    /// </summary>
    public IEnumerable<Node> CentralRedoSequence
    {
      get
      {
        for (Node node = FirstRedo; node != null; node = node.PrimaryChild)
        {
          yield return node;
        }
      }
    }

    /// <summary>
    /// Clears the undo/redo history of all nodes except the root node.
    /// </summary>
    public void Clear() => Clear(Root);

    /// <summary>
    /// Clears the undo/redo history beginning at the specified node.
    /// </summary>
    public void Clear(Node node)
    {
      if (node == null) return;
      if (node.ChildIds.IsNullOrEmpty()) return;

      lock (_lock)
      {
        // Descendants are collected before any child is detached, because detaching would make
        // them unreachable from this node.
        Node[] descendants = node.AllDescendants();
        foreach (Node child in node.Children) node.RemoveChild(child);
        foreach (Node des in descendants)
        {
          _map.Remove(des.Id);
          OnRemoved(des);
        }

        UpdateFirstFields();
      }
    }

    /// <summary>
    /// Removes all secondary child nodes along the primary child branch of the root node.
    /// </summary>
    public void Prune() => Prune(Root, true);

    /// <summary>
    /// Removes all secondary child nodes along the primary child branch of the node.
    /// </summary>
    public void Prune(Node node, bool recursive = false)
    {
      if (node == null) return;
      if (node.ChildIds == null) return;
      if (!recursive && node.ChildIds.Length <= 1) return;

      lock (_lock)
      {
        for(; node != null; node = node.PrimaryChild)
        {
          // For each secondary child, its subtree is cleared first and then the child itself is
          // detached and removed from the map, so no orphaned entries remain in _map.
          foreach (Node child in node.SecondaryChildren)
          {
            Clear(child);
            node.RemoveChild(child);
            _map.Remove(child.Id);
            OnRemoved(child);
          }

          // Without the recursive flag only the given node's side branches are removed; with it
          // the walk continues down the primary chain.
          if (!recursive) break;
        }
      }
    }

    /// <summary>
    /// Removes a node and moves it state changes to it's parent node.
    /// </summary>
    public void Merge(Node node)
    {
      if (node == null) return;

      lock (_lock)
      {
        // The primary child is captured before merging because TryMerge folds it into this node,
        // and its Id must then be removed from the map.
        Node child = node.PrimaryChild;
        if (node.TryMerge())
        {
          _map.Remove(child.Id);
          UpdateFirstFields();

          OnMerged(node);
        }
      }
    }

    /// <summary>
    /// Removes a node and links it's child nodes with it's parent.
    /// </summary>
    public void Remove(Node node)
    {
      if (node == null) return;

      Node parent = node.Parent;
      Node child = node.PrimaryChild;

      if (parent == null) return;
      if (!parent.RemoveChild(node)) return;

      // The removed node's primary child becomes the parent's new primary child, and its secondary
      // children are re-attached to the parent as secondaries, so no branch is lost.
      parent.AddPrimaryChild(child);
      parent.AddSecondaryChildren(node.SecondaryChildren);

      UpdateFirstFields();

      _map.Remove(node.Id);
      OnRemoved(node);
    }

    /// <summary>
    /// Moves the nodes in the array to the new location defined by the link parameter.
    /// The last node in the array will be connected to the first node in the link tuple and the second
    /// node in the link tuple will be connected to the first node in the nodes array.
    /// </summary>
    /// <param name="nodes">Nodes to move. Each node in the array must be the primary child of the previous node.
    /// All nodes must have the same common parent, which will be re-connected to the primary child of the
    /// last node in the array.
    /// </param>
    /// <param name="link">Where the nodes will be deposited. The first node represents the node which will be in
    /// the position of the second node after the move. The second node is optional and represents the child
    /// of the first node after the move. The nodes in this tuple need not have a parent-child relationship prior
    /// to the move, but if they do the parent will be replaced.
    /// </param>
    /// <param name="showModifierWarning">If true then a warning will be shown explaining the dangers of
    /// modifying the undo history tree.
    /// The user can cancel the operation without penalty, or ignore the warning and continue.
    /// By setting this to false the modifier warning will not be shown and the undo tree will be
    /// modified.
    /// </param>
    /// <param name="showStateWarning">If true and the new location of the nodes represents a state
    /// change (an undo node changing the history to a redo node or vice-versa) then a warning will be shown explaining the
    /// dangers of this. The user can cancel the operation without penalty, or ignore the warning and continue.
    /// By setting this to false the state warning will not be shown and the nodes state will be changed
    /// automatically.
    /// </param>
    /// <exception cref="UndoException">Thrown if the nodes in the move parameter do not have a valid parent-child
    /// relationship or if the link does not contain a valid parent-child relationship or only one non-null node.</exception>
    public void Move(Node[] nodes, (Node Parent, Node Child) link, bool showModifierWarning, bool showStateWarning)
    {
      if (nodes.IsNullOrEmpty()) return;
      if (link.Parent == null) return;
      if (link.Child != null)
      {
        if (!link.Parent.IsPrimaryNode(link.Child) && !link.Parent.IsSecondaryNode(link.Child))
          throw new UndoException("The two nodes provided in the 'link' argument must have a parent-child relationship.");
      }

      // The moved nodes must form an unbroken primary chain; otherwise the first node's parent and
      // the last node's child would not belong to the same path and the splice would disconnect
      // the tree.
      for (int i = 1; i < nodes.Length; i++)
      {
        if (nodes[i] != nodes[i - 1].PrimaryChild)
          throw new UndoException("Each node in the move array must be the primary child of the previous node.");
      }

      Node firstMove = nodes[0];
      Node revLinkChild = nodes.Last();
      Node oldParent = firstMove.Parent;
      Node oldChild = revLinkChild.PrimaryChild;
      // Root has no parent and cannot be moved; this check returns before any warning is shown.
      if (oldParent == null) return;

      if (showModifierWarning && !ProceedWithModification()) return;
      if (showStateWarning && RequiresStateChange(nodes, link) && !ProceedWithStateChange()) return;

      // The three replacements splice the chain out of its old place and into the new one. Order
      // matters: the old parent is reconnected to the chain's former child first, so that link
      // survives before the last moved node is given its new child.
      oldParent.ReplaceChild(firstMove, oldChild);
      revLinkChild.ReplaceChild(oldChild, link.Child);
      link.Parent.ReplaceChild(link.Child, firstMove);

      // After splicing, the moved records are set to the state implied by their new neighbours,
      // with undo/redo run in the mode that passes true and false. This keeps every node before
      // FirstRedo in undo state and every node after it in redo state.
      MoveNodesToState(nodes, ImpliedState(nodes, link));

      UpdateFirstFields();
      OnMoved(nodes, oldParent, link.Parent);
    }

    private bool ProceedWithModification()
    {
      var error = new Error("Undo Modification Warning", null);
      {
        error.Origin = "Undo History";
        error.Location = "Grasshopper.Undo.History.cs";
        error.ErrorId = new Guid("00000000-1406-48b6-85f5-4c075c9640b2");

        error.Message = "Undo history modification warning.";
        error.Explanation =
          $"It is dangerous to manually modify the undo history as it may leave the history in a non-functional state. " +
          $"{Environment.NewLine}" +
          $"Records which must be undone and redone in a specific order may no longer work, or steps which depend on other steps " +
          $"may become meaningless.";

        error.Suggestions =
          $"If you wish to re-instate an object or change which is on a separate branch of the undo history tree, you could consider " +
          $"navigating to the alternate branch and copy-pasting the object into the main branch.";
      }

      bool proceed = true;
      error.Actions.Add(new ErrorAction("Cancel", "Cancel the undo modification.", true, () => proceed = false));
      error.Actions.Add(new ErrorAction("Proceed", "Proceed with the scheduled modification.", true, () => proceed = true));

      error.ShowModal(Mouse.Position);

      return proceed;
    }

    private bool ProceedWithStateChange()
    {
      var error = new Error("Undo State Change Warning", null);
      {
        error.Origin = "Undo History";
        error.Location = "Grasshopper.Undo.History.cs";
        error.ErrorId = new Guid("00000000-166A-4B7C-8F1E-F1FA3DBA0635");

        error.Message = "Undo state change warning.";
        error.Explanation =
          $"Changing the state of an undo node from 'undo' to 'redo' or vice versa without actually performing the implied " +
          $"undo or redo operation can lead to strange outcomes. {Environment.NewLine}" +
          $"Certain actions may collect data during an undo operation which are required during the subsequent redo operation. " +
          $"Changing the state without running the action may interfere with their validity.";

        error.Suggestions =
          $"If you wish to safely move one or more actions to new locations within the undo history, you could consider " +
          $"undoing or redoing enough steps so that the state of the drop site matches the state of the dragged nodes.";
      }

      bool proceed = true;
      error.Actions.Add(new ErrorAction("Cancel", "Cancel the state change.", true, () => proceed = false));
      error.Actions.Add(new ErrorAction("Proceed", "Proceed with the state change.", true, () => proceed = true));

      error.ShowModal(Mouse.Position);

      return proceed;
    }

    /// <summary>
    /// Example: dropping between an undo parent and an undo child keeps Undo; dropping under a redo
    /// parent with no child gives Redo; dropping between an undo parent and its secondary child
    /// gives Redo, since a side branch is never applied.
    /// </summary>
    private static State ImpliedState(Node[] nodes, (Node Parent, Node Child) link)
    {
      if (link.Child == null)
      {
        if (link.Parent.Record.State == State.Redo)
          return State.Redo;
        else
          return nodes[0].Record.State;
      }

      if (link.Parent.Record.State == link.Child.Record.State)
        return link.Parent.Record.State;

      if (!link.Parent.IsPrimaryNode(link.Child))
        return State.Redo;

      return nodes[0].Record.State;
    }

    /// <summary>
    /// Returns true as soon as any moved node differs from the implied state, so the state warning
    /// appears even if only one record would flip.
    /// </summary>
    private static bool RequiresStateChange(Node[] nodes, (Node Parent, Node Child) link)
    {
      State s = ImpliedState(nodes, link);

      foreach (Node node in nodes)
      {
        if (node.Record.State != s) return true;
      }

      return false;
    }

    private void MoveNodesToState(Node[] nodes, State state)
    {
      foreach (Node node in nodes)
      {
        if (node.Record.State == state) continue;

        if (state == State.Undo) node.Record.Redo(Document, true, false);
        else node.Record.Undo(Document, true, false);
      }
    }

    /// <summary>
    /// Shows the History for debugging purposes.
    /// </summary>
    public Form ShowHistory(Eto.Forms.Window owner) => ShowHistory(new HistoryBrowser(this), owner);

    /// <summary>
    /// Shows the History for debugging purposes.
    /// </summary>
    public static Form ShowHistory(Canvas canvas) => ShowHistory(new HistoryBrowser(canvas), canvas.ParentWindow);

    private static Form ShowHistory(HistoryBrowser browser, Eto.Forms.Window owner)
    {
      var window = new Form();
      {
        window.Title = "Grasshopper Undo/Redo History";
        window.Owner = owner;
        window.Content = browser;
        window.Width = 400;
        window.Height = 500;
        window.Maximizable = false;
        window.Minimizable = false;
        window.ShowInTaskbar = false;
      }
      window.Show();

      return window;
    }

    /// <summary>
    /// Records a combination of actions to the undo list.
    /// </summary>
    /// <param name="record">The action set. Cannot be null.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="record"/> is null.</exception>
    public void Do(Record record)
    {
      if (record == null) throw new ArgumentNullException(nameof(record));

      Node node;
      lock (_lock)
      {
        // A new step always attaches as the primary child of the last undone step, or of Root when
        // nothing is undone. Any redo chain below it becomes a secondary branch instead of being
        // discarded, and FirstRedo is cleared.
        node = FirstUndo ?? Root;
        node = node.AddPrimaryChild(record);

        _map.Add(node.Id, node);

        FirstUndo = node;
        FirstRedo = null;
      }

      // Document.Modify and the event handlers run outside the lock, so listeners may call back
      // into History without blocking.
      Document.Modify();
      OnAdded(node);
    }

    /// <summary>
    /// Records an action to the undo list.
    /// </summary>
    /// <param name="name">The action name (verb noun)</param>
    /// <param name="action">The action to record. Cannot be null.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="action"/> is null.</exception>
    public void Do(VerbNoun name, Action action)
    {
      Do(new Record(name, action));
    }

    /// <summary>
    /// Records multiple actions to the undo list.
    /// </summary>
    /// <param name="name">The action name (verb noun).</param>
    /// <param name="actions">The actions to record. Cannot be null.</param>
    public void Do(VerbNoun name, ActionList actions)
    {
      // An empty action list records nothing, so no empty step appears in the history.
      if (actions.Count > 0)
        Do(new Record(name, actions.ToArray()));
    }

    /// <summary>
    /// Records multiple actions to the undo list.
    /// </summary>
    /// <param name="name">The action name (verb noun).</param>
    /// <param name="actions">The actions to record.</param>
    public void Do(VerbNoun name, params Action[] actions)
    {
      if (!actions.IsNullOrEmpty())
        Do(new Record(name, actions));
    }

    /// <summary>
    /// Records multiple actions to the undo list.
    /// </summary>
    /// <param name="name">The action name (verb noun).</param>
    /// <param name="actions">The actions to record.</param>
    public void Do(VerbNoun name, IEnumerable<Action> actions)
    {
      Action[] array = actions.ToArray();
      if (!array.IsNullOrEmpty())
        Do(new Record(name, array));
    }

    /// <summary>
    /// Several effect flags can trigger the same reaction; each of the three reactions runs at most
    /// once per call.
    /// </summary>
    private void AutoResponse(Effects response)
    {
      if(response.HasFlag(Effects.ExpireLayout) || response.HasFlag(Effects.InvalidateDisplay))
        Editor.Instance.Canvas.Invalidate();
      
      if(response.HasFlag(Effects.ExpireSolution) || response.HasFlag(Effects.InvalidateSolution))
        Document.Solution.Start();

      if(response.HasFlag(Effects.ExpirePreview) || response.HasFlag(Effects.InvalidatePreview))
        Document.Preview.Schedule();
    }

    /// <summary>
    /// Undoes the last combination of actions, if any.
    /// </summary>
    public void Undo()
    {
      lock (_lock)
      {
        Node last = FirstUndo;
        if (last == null) return;

        last.Record.Undo(Document);

        FirstRedo = last;
        // ParentIfNotRoot makes FirstUndo null after undoing the first step, so Root is never
        // undone.
        FirstUndo = last.ParentIfNotRoot;

        AutoResponse(last.Record.Response);
      }

      OnUndone();
    }

    /// <summary>
    /// Re-does the next combination of actions, if any.
    /// </summary>
    public void Redo()
    {
      lock (_lock)
      {
        Node next = FirstRedo;
        if (next == null) return;

        next.Record.Redo(Document);

        FirstUndo = next;
        // Redo follows only the primary child; secondary branches are reached through Redo(Node).
        FirstRedo = next.PrimaryChild;

        AutoResponse(next.Record.Response);
      }

      OnRedone();
    }

    /// <summary>
    /// Undoes all primary child nodes belonging to the specified node.
    /// You cannot undo the root node.
    /// </summary>
    public void Undo(Node node)
    {
      // You can't undo a node that's already set to be redone.
      if (node.Record.State == State.Redo) return;
      // You can't undo the root node.
      if (node.IsRoot) return;

      // Undoing stops at the given node, so it and every undo-state primary descendant below it
      // are undone, youngest first, and the effects of all of them are merged into one
      // AutoResponse.
      Node last = node.YoungestPrimaryUndoDescendant;

      Effects response = Effects.None;
      lock (_lock)
      {
        while (last != null)
        {
          // Perform undo action.
          last.Record.Undo(Document);
          response |= last.Record.Response;

          FirstRedo = last;
          // When the parent is Root, FirstUndo becomes null, matching the rule that Root is never
          // undone.
          FirstUndo = last.Parent.IsRoot ? null : last.Parent;

          if (node == last) break;
          last = last.Parent;
        }
      }

      AutoResponse(response);
      OnUndone();
    }

    /// <summary>
    /// Re-does the nodes to reach the specified node, if any.
    /// </summary>
    public void Redo(Node node)
    {
      // You can't redo a node that isn't set to be redone.
      if (node.Record.State == State.Undo) return;
      // You can't redo the root node.
      if (node.IsRoot) return;

      int undones = 0;
      int redones = 0;

      Effects response = Effects.None;
      // The walk starts from whichever end is current (last undone step, else the root) and
      // undoes or redoes every node on the path to the target, so the document passes through each
      // intermediate state in tree order.
      Node[] nodes = FindShortestPath(FirstUndo ?? Root, node);
      if (nodes.IsNullOrEmpty()) return;

      for (int i = 0; i < nodes.Length; i++)
      {
        if (nodes[i].IsRoot) continue;
        switch (nodes[i].Record.State)
        {
          // Undo-state nodes that lie above the target on its own ancestry stay applied; only
          // nodes off that ancestry are rolled back.
          case State.Undo when nodes[i].IsDescendantNode(node):
            continue;

          case State.Undo:
            undones++;
            nodes[i].Record.Undo(Document);
            response |= nodes[i].Record.Response;
            break;

          case State.Redo:
            redones++;
            nodes[i].Record.Redo(Document);
            response |= nodes[i].Record.Response;
            break;
        }
      }

      // Rebalance the history around the node.
      bool modified = false;
      {
        // Promoting the target and every ancestor to primary child makes the target's branch the
        // central sequence, which UpdateFirstFields then reads to locate FirstUndo and FirstRedo.
        Node promote = node;
        while (promote != null)
        {
          if (promote.Parent != null)
            modified |= promote.Parent.PromoteChild(promote);

          promote = promote.Parent;
        }
      }

      UpdateFirstFields();

      AutoResponse(response);
      if(undones > 0) OnUndone();
      if (redones > 0) OnRedone();
      // Modified is raised here only when promotion changed which child is primary; the undo and
      // redo events above cover the record state changes.
      if (modified) Modified?.Invoke(this, new UndoEventArgs(this));
    }
    #endregion
    #region private
    internal Node FindCommonAncestor(Node a, Node b)
    {
      if (a.IsDescendantNode(b)) return a;

      while (b != null)
      {
        if (b.IsDescendantNode(a)) return b;

        b = b.Parent;
      }

      return null;
    }
    /// <summary>
    /// Returns a path ordered from a to b, both included, going through their common ancestor when
    /// neither contains the other. The ancestor appears once, at the end of the upward part. An
    /// empty array means the nodes are in different trees.
    /// </summary>
    internal Node[] FindShortestPath(Node a, Node b)
    {
      List<Node> nodes = new List<Node>();

      if (a.IsDescendantNode(b))
      {
        while (true)
        {
          nodes.Add(b);
          if (a == b) break;
          b = b.Parent;
        }
        nodes.Reverse();
      }
      else if (b.IsDescendantNode(a))
      {
        while (true)
        {
          nodes.Add(a);
          if (a == b) break;
          a = a.Parent;
        }
      }
      else
      {
        Node ancestor = FindCommonAncestor(a, b);
        if (ancestor == null) return new Node[0];

        List<Node> buffer = new List<Node>();
        while (true)
        {
          buffer.Add(a);
          if (a == ancestor) break;
          a = a.Parent;
        }

        nodes.AddRange(buffer);
        buffer.Clear();

        while (true)
        {
          if (b == ancestor) break;
          buffer.Add(b);
          b = b.Parent;
        }

        buffer.Reverse();
        nodes.AddRange(buffer);
      }

      return nodes.ToArray();
    }
    #endregion
    #region public actions API
    /// <summary>
    /// Enumerates all undo actions in the history, moving towards the root.
    /// </summary>
    public IEnumerable<Action> UndoActions
    {
      get
      {
        foreach(Node node in CentralUndoSequence)
        {
          for(int i = 0; i < node.Record.Count; i++)
          {
            yield return node.Record[i];
          }
        }
      }
    }
    /// <summary>
    /// Enumerates all undo actions of the specified type in the history, moving towards the root.
    /// </summary>
    public IEnumerable<T> UndoActionsOfType<T>() where T : Action
    {
      foreach (Node node in CentralUndoSequence)
      {
        for (int i = 0; i < node.Record.Count; i++)
        {
          if (node.Record[i] is T t)
            yield return t;
        }
      }
    }

    /// <summary>
    /// Enumerates all redo actions in the history, moving towards the last child.
    /// </summary>
    public IEnumerable<Action> RedoActions
    {
      get
      {
        foreach (Node node in CentralRedoSequence)
        {
          for (int i = 0; i < node.Record.Count; i++)
          {
            yield return node.Record[i];
          }
        }
      }
    }
    /// <summary>
    /// Enumerates all redo actions of the specified type in the history, moving towards the last child.
    /// </summary>
    public IEnumerable<T> RedoActionsOfType<T>() where T : Action
    {
      foreach (Node node in CentralRedoSequence)
      {
        for (int i = 0; i < node.Record.Count; i++)
        {
          if (node.Record[i] is T t)
            yield return t;
        }
      }
    }

    /// <summary>
    /// Looks through the undo history for a <see cref="CreateObjectAction"/> which instantiated an object
    /// with the specified instance Id.
    /// </summary>
    public CreateObjectAction FindCreationAction(Guid instanceId)
    {
      foreach(CreateObjectAction action in UndoActionsOfType<CreateObjectAction>())
      {
        if (action.InstanceId == instanceId)
          return action;
      }
      return null;
    }

    /// <summary>
    /// Looks through the undo history for a <see cref="DeleteObjectAction"/> which deleted an object
    /// with the specified instance Id.
    /// </summary>
    public DeleteObjectAction FindDeletionAction(Guid instanceId)
    {
      foreach (DeleteObjectAction action in UndoActionsOfType<DeleteObjectAction>())
      {
        if (action.InstanceId == instanceId)
          return action;
      }
      return null;
    }
    #endregion
  }
}
