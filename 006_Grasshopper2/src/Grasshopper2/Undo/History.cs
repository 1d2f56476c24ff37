/*
 * Keeps a document's undo history as a tree of nodes under Root, where each node's record is
 * either done (State.Undo) or undone (State.Redo), and the primary-child chain from Root is the
 * active line of edits. Do appends records under FirstUndo. Undo and Redo step along that chain.
 * Undo(Node) and Redo(Node) jump to any node by undoing and redoing the records on the path
 * between. FirstUndo and FirstRedo cache the done/undone boundary on that chain, and methods that
 * reshape the tree call UpdateFirstFields afterwards to recompute them. Every node is also indexed
 * by id in _map, which Store writes out and the reader constructor rebuilds.
 */
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Undo;

[IoId("00000000-4a34-4f65-83ba-480c30841fb4")]
public class History : IStorable
{
	(Guid, Node?) _lastResult;

	public event EventHandler<UndoEventArgs>? Undone;
	public event EventHandler<UndoEventArgs>? Redone;
	/// <summary>
	/// Raised after each node-level event by the On helpers below, and by Redo(Node) when promoting
	/// nodes changed the tree.
	/// </summary>
	public event EventHandler<UndoEventArgs>? Modified;
	public event EventHandler<UndoNodeEventArgs>? NodeAdded;
	public event EventHandler<UndoNodeEventArgs>? NodeRemoved;
	public event EventHandler<UndoNodeEventArgs>? NodeMerged;
	public event EventHandler<UndoNodeMovedEventArgs>? NodeMoved;

	void OnUndone() => Undone?.Invoke(this, new UndoEventArgs(this));
	void OnRedone() => Redone?.Invoke(this, new UndoEventArgs(this));
	void OnAdded(Node node)
	{
		NodeAdded?.Invoke(this, new UndoNodeEventArgs(this, node));
		Modified?.Invoke(this, new UndoEventArgs(this));
	}
	void OnRemoved(Node node)
	{
		NodeRemoved?.Invoke(this, new UndoNodeEventArgs(this, node));
		Modified?.Invoke(this, new UndoEventArgs(this));
	}
	void OnMerged(Node node)
	{
		NodeMerged?.Invoke(this, new UndoNodeEventArgs(this, node));
		Modified?.Invoke(this, new UndoEventArgs(this));
	}
	void OnMoved(Node[] nodes, Node? oldParent, Node? newParent)
	{
		NodeMoved?.Invoke(this, new UndoNodeMovedEventArgs(this, nodes, oldParent, newParent));
		Modified?.Invoke(this, new UndoEventArgs(this));
	}

	/// <summary>
	/// Guards FirstUndo, FirstRedo and _map in Do, Undo, Redo, Clear, Prune and UpdateFirstFields.
	/// C# locks are reentrant, so Prune calling Clear, and both calling UpdateFirstFields while
	/// already holding it, does not deadlock.
	/// </summary>
	readonly object _lock = new();

	/// <summary>
	/// Holds every node, Root included, by id. Store writes exactly these nodes, so a node detached
	/// from the tree must also be removed here or it will be saved again.
	/// </summary>
	readonly Dictionary<Guid, Node> _map = [];

	internal History(Doc.Document doc)
	{
		Document = doc ?? throw new ArgumentNullException(nameof(doc));
		Root = new Node(this);

		_map.Add(Root.Id, Root);
	}

	/// <summary>
	/// Placeholder constructor for derived classes.
	/// </summary>
	internal History(IReader reader) => throw new Exception("You must use the 'History(Document, IReader)' constructor to successfully deserialise an History instance.");

	/// <summary>
	/// Reads the Root id, then readers named node 0, 1, 2 and so on until the first missing index,
	/// so a gap ends loading. The early returns still run the finally block.
	/// </summary>
	internal History(Doc.Document doc, IReader reader)
	{
		Document = doc ?? throw new ArgumentNullException(nameof(doc));

		try
		{
			if (reader.FindItem("Root") is not { } rootItem) return;
			if (rootItem.Type != GrasshopperIO.DataBase.DataType.Guid128) return;

			var rootId = rootItem.GetGuid;

			for (var i = 0; i < int.MaxValue; i++)
			{
				if (reader.FindReader(new Name("node", i)) is not { } nodeReader) return;
				var node = new Node(this, nodeReader);

				_map.Add(node.Id, node);

				if (node.Id == rootId)
					Root = node;
			}
		}
		finally
		{
			// No loaded node carried the stored root id, or nothing was read at all. Whatever was
			// loaded is discarded in favour of a lone fresh Root, so the history is never left
			// without a root.
			if (Root is null)
			{
				Root = new Node(this);

				_map.Clear();
				_map.Add(Root.Id, Root);
			}

			// Derives FirstUndo and FirstRedo from the states the loaded nodes carry.
			UpdateFirstFields();
		}
	}

	/// <summary>
	/// Writes the root id, then each mapped node under consecutive indices from 0, which is the
	/// layout the reader constructor scans for. Enumeration order does not matter because Root is
	/// recognised by id, not position.
	/// </summary>
	public void Store(IWriter writer)
	{
		var index = 0;

		writer.Guid128("Root", Root.Id);
		foreach (var node in _map.Values)
		{
			var childWriter = writer.CreateWriter(new Name("node", index++));
			node.Store(childWriter);
		}
	}

	public Doc.Document Document { get; }

	public Node Root { get; }

	/// <summary>
	/// True when Root has no children at all, whether their records are done or undone.
	/// </summary>
	public bool IsEmpty => Root.ChildIds.Length switch { 0 => true, _ => false };

	#region Methods

	/// <summary>
	/// Checks Root first, then the cache, then the dictionary. An unknown id returns null and
	/// leaves the cache untouched.
	/// </summary>
	internal Node? Find(Guid id)
	{
		if (Root.Id == id)
			return Root;

		if (id == _lastResult.Item1)
			return _lastResult.Item2;

		if (_map.TryGetValue(id, out var node))
		{
			_lastResult = new ValueTuple<Guid, Node>(id, node);
			return node;
		}

		return null;
	}

	#endregion

	#region Internals

	public Node? FirstUndo { get; private set; }

	public Node? FirstRedo { get; private set; }

	/// <summary>
	/// Walks Root's primary chain. FirstUndo becomes the last node of the leading run of done
	/// nodes, and FirstRedo the node after it. Example: Root→A(Undo)→B(Undo)→C(Redo) gives
	/// FirstUndo B and FirstRedo C. If Root's primary child is already undone, FirstUndo stays
	/// null. If the chain ends while still done, FirstRedo stays null.
	/// </summary>
	void UpdateFirstFields()
	{
		lock (_lock)
		{
			FirstUndo = null;
			FirstRedo = null;

			var candidate = Root.PrimaryChild;
			if (candidate is null) return;

			if (candidate.Record.State is State.Redo)
			{
				FirstRedo = candidate;
				return;
			}

			FirstUndo = candidate;
			Node? fc;
			while (true)
			{
				fc = FirstUndo.PrimaryChild;
				if (fc is null) return;
				if (fc.Record.State is not State.Undo) break;

				FirstUndo = fc;
			}

			FirstRedo = fc;
		}
	}

	/// <summary>
	/// The sequence of nodes from FirstUndo down to Root.
	/// </summary>
	public IEnumerable<Node> CentralUndoSequence
	{
		get
		{
			// Climbs parents from FirstUndo, youngest first. The loop stops at the node without a
			// parent, so Root is never yielded. Empty when FirstUndo is null.
			for (var node = FirstUndo; node?.Parent is not null; node = node.Parent)
				yield return node;
		}
	}

	/// <summary>
	/// The sequence of nodes from FirstRedo to the youngest unnamed branch.
	/// </summary>
	public IEnumerable<Node> CentralRedoSequence
	{
		get
		{
			// Starts at FirstRedo and follows primary children to the end of the chain. Empty when
			// FirstRedo is null.
			var node = FirstRedo;

			while (node is not null)
			{
				yield return node;
				node = node.PrimaryChild;
			}
		}
	}
	#endregion

	#region Get, clear, prune and remove nodes

	/// <summary>
	/// Clears/erases ALL history nodes in this <see cref="History"/> structure.
	/// <para>This method is equivalent to calling <see cref="Clear(Node?)"/> with <see cref="Root"/> as the argument.</para>
	/// </summary>
	public void Clear() => Clear(Root);

	/// <summary>
	/// Clears/erases all history nodes below the specified node.
	/// </summary>
	public void Clear(Node node)
	{
		if (node is null) return;
		if (node.ChildIds.IsNullOrEmpty()) return;

		lock (_lock)
		{
			// Descendants are gathered before the children are detached, while they can still be
			// reached from node. They are then unmapped and announced one by one.
			var descendants = node.AllDescendants();

			foreach (var child in node.Children)
				node.RemoveChild(child);

			foreach (var d in descendants)
			{
				_map.Remove(d.Id);
				OnRemoved(d);
			}

			UpdateFirstFields();
		}
	}

	/// <summary>
	/// Removes all secondary branches from the undo history.
	/// </summary>
	public void Prune() => Prune(Root, recursive: true);

	/// <summary>
	/// Removes all secondary branches from beneath the specified node.
	/// </summary>
	/// <param name="node"></param>
	/// <param name="recursive"></param>
	public void Prune(Node node, bool recursive = false)
	{
		if (node is null) return;
		if (node.ChildIds is null) return;
		if (!recursive && node.ChildIds.Length <= 1) return;

		lock (_lock)
		{
			// Walks node's primary chain, stripping the secondary branches of each node. Without
			// recursive, only node itself is processed.
			for (var n = node; n is not null; n = n.PrimaryChild)
			{
				foreach (var child in n.SecondaryChildren)
				{
					// Clear unmaps and announces only the descendants of child, so child itself is
					// detached, unmapped and announced here.
					Clear(child);

					n.RemoveChild(child);
					_map.Remove(child.Id);

					OnRemoved(child);
				}

				if (!recursive)
					break;
			}
		}
	}

	/// <summary>
	/// Removes the specified node from the history structure.
	/// </summary>
	public void Remove(Node node)
	{
		if (node is null) return;

		// The parent and primary child are read before detaching. A node without a parent (Root)
		// or one the parent does not hold is left alone.
		var parent = node.Parent;
		var primary = node.PrimaryChild;

		if (parent is null) return;
		if (!parent.RemoveChild(node)) return;

		// Splices the node out. Its primary child takes its place, and its secondary branches move
		// up to the parent, so its descendants stay mapped.
		parent.AddPrimaryChild(primary);
		parent.AddSecondaryChildren(node.SecondaryChildren);

		UpdateFirstFields();

		_map.Remove(node.Id);
		OnRemoved(node);
	}

	/// <summary>
	/// Moves the specified nodes beneath another node in the history tree.
	/// This operation does NOT change the state (undo/redo) of the moved nodes.
	/// </summary>
	/// <param name="nodes">The node array to move.</param>
	/// <param name="link">The connection point within the destination node array. The new destination can be before or aftr 'dstNode'.</param>
	/// <param name="showStateWarning">Indicates whether to show state (undo/redo) warnings when required during the move.</param>
	/// <exception cref="UndoException"></exception>
	public void Move(Node[] nodes, (Node? parent, Node? child) link, bool showStateWarning)
	{
		// link.parent is the drop site and link.child is the child of it to insert before; a null
		// child appends below the parent.
		if (nodes.IsNullOrEmpty()) return;
		if (link.parent is null) return;
		if (link.child is not null)
			if (!link.parent.IsPrimaryNode(link.child) && !link.parent.IsSecondaryNode(link.child))
				throw new UndoException("The two nodes provided in the 'link' argument must have a parent-child relationship.");

		// The moved nodes must form one consecutive run of the primary chain, for example B, C
		// from A→B→C→D.
		for (var i = 1; i < nodes.Length; i++)
			if (!ReferenceEquals(nodes[i], nodes[i - 1].PrimaryChild))
				throw new UndoException("Each node in the move array must be the primary child of the previous node.");

		var moveParent = nodes[0];
		var moveChild = nodes.Last();

		// Both ends of the gap are captured before any rewiring, because the ReplaceChild calls
		// below change these links.
		var prevDstParent = moveParent.Parent;
		var prevDstChild = moveChild.PrimaryChild;

		if (prevDstParent is null) return;

		//Ask user if state correction is required.
		if (showStateWarning && RequiresStateChange(nodes, link))
		{
			if (!ProceedWithStateChange()) return;
		}

		// Rewires in three steps: the old parent takes the node after the run, the run's last node
		// takes link.child, and link.parent takes the run's first node. Example: Root→A→B→C→D
		// moving [B,C] to (D, null) gives A→D, C with no child, and D→B→C.
		prevDstParent.ReplaceChild(moveParent, prevDstChild);
		moveChild.ReplaceChild(prevDstChild, link.child);
		link.parent.ReplaceChild(link.child, moveParent);

		//Update states to match.
		MoveNodesToState(nodes, ImpliedState(nodes, link));

		UpdateFirstFields();
		OnMoved(nodes, prevDstParent, link.parent);

		Document?.Solution.Start();
	}

	/// <summary>
	/// Asks the user once per process. After the first Proceed, the static flag turns the dialog
	/// off for all histories. The variable proceed starts true and becomes false only if the Cancel
	/// action runs.
	/// </summary>
	internal static bool ProceedWithModification()
	{
		var proceed = true;
		if (WarnAboutManualChanges)
		{
			new UI.ErrorFeedback.Error("Undo Modification Warning", null)
			{
				Origin = "Undo History",
				Location = "Grasshopper2.Undo.History.cs",
				ErrorId = new Guid("00000000-1406-48b6-85f5-4c075c9640b2"),
				Message = "Undo history modification warning.",
				Explanation = "It is dangerous to manually modify the undo history as it may leave the history in a non-functional state. " +
				Environment.NewLine +
				"Records which must be undone and redone in a specific order may no longer work, or steps which depend on other steps may become meaningless.",
				Suggestions = "If you wish to re-instate an object or change which is on a separate branch of the undo history tree, you could consider navigating to the alternate branch and copy-pasting " +
				"the object into the main branch.",
				Actions =
				{
					new("Cancel", "Cancel the undo modification.", true, () => proceed = false ),
					new("Proceed", "Proceed with the scheduled modification.", true, () => proceed = true ),
				}
			}.ShowModal(global::Eto.Forms.Mouse.Position, UI.ErrorFeedback.ErrorFields.Common);

			if (proceed) WarnAboutManualChanges = false;
		}

		return proceed;
	}

	/// <summary>
	/// Checks whether a move operation will require a state change, and if so, the user is warned.
	/// User may choose to proceed or cancel.
	/// </summary>
	bool ProceedWithStateChange()
	{
		// Unlike ProceedWithModification, this warning is not gated by WarnAboutManualChanges and
		// appears on every qualifying move.
		var error = new UI.ErrorFeedback.Error("Undo State Change Warning", null)
		{
			Origin = "Undo History",
			Location = "Grasshopper2.Undo.History.cs",
			ErrorId = new Guid("00000000-166A-4B7C-8F1E-F1FA3DBA0635"),
			Message = "Undo state change warning.",
			Explanation = "Changing the state of an undo node from 'undo' to 'redo' or vice versa without actually performing the implied undo or redo operation can lead to strange outcomes. " +
			Environment.NewLine +
			"Certain actions may collect data during an undo operation which are required during the subsequent redo operation. " +
			"Changing the state without running the action may interfere with their validity.",
			Suggestions = "If you wish to safely move one or more actions to new locations within the undo history, you could consider undoing or redoing enough steps so that " +
			"the state of the drop site matches the state of the dragged nodes."
		};

		var proceed = true;
		error.Actions.Add(new("Cancel", "Cancel the state change.", true, () => proceed = false));
		error.Actions.Add(new("Proceed", "Proceed with the state change.", true, () => proceed = true));

		error.ShowModal(global::Eto.Forms.Mouse.Position, UI.ErrorFeedback.ErrorFields.Common);
		return proceed;
	}

	/// <summary>
	/// Extract the state (undo or redo) of the combined move operation.
	/// </summary>
	static State ImpliedState(Node[] nodes, (Node? parent, Node? child) link)
	{
		// Appending below an undone parent forces Redo. Appending below a done parent keeps the
		// first moved node's state. Between a parent and child in the same state, that state is
		// used. Between mismatched nodes, a secondary child forces Redo, and a primary child keeps
		// the first moved node's state.
		if (link.child is null)
		{
			if (link.parent.Record.State is State.Redo)
				return State.Redo;

			return nodes[0].Record.State;
		}

		if (link.parent.Record.State == link.child.Record.State)
			return link.parent.Record.State;

		if (!link.parent.IsPrimaryNode(link.child))
			return State.Redo;

		return nodes[0].Record.State;
	}

	/// <summary>
	/// Determines whether any of the specified moved nodes must have the state changed for the move operation to make logical sense.
	/// </summary>
	static bool RequiresStateChange(Node[] nodes, (Node? parent, Node? child) link)
	{
		// True if any moved node differs from the implied state. An empty nodes array returns
		// false.
		var state = ImpliedState(nodes, link);
		foreach(var node in nodes)
			if (node.Record.State != state)
				return true;

		return false;
	}

	/// <summary>
	/// Ensures that all the specified nodes are in the specified state.
	/// All nodes are either undone or redone if necessary.
	/// </summary>
	/// <param name="nodes"></param>
	/// <param name="state"></param>
	void MoveNodesToState(Node[] nodes, State state)
	{
		foreach (var node in nodes)
		{
			if (node.Record.State == state)
				continue;

			// Reaching State.Undo means the record must be done, so Redo is called. Reaching
			// State.Redo calls Undo. Both prepare and perform are requested.
			if (state == State.Undo) //node.Record.State is State.Redo
				node.Record.Redo(Document, prepare: true, perform: true);
			else                           //node.Record.State is State.Undo
				node.Record.Undo(Document, prepare: true, perform: true);
		}
	}

	/// <summary>
	/// Shows the undo history browser with this history.
	/// </summary>
	public global::Eto.Forms.Form ShowHistory(global::Eto.Forms.Window owner) => ShowHistory(new HistoryBrowser(this), owner);

	/// <summary>
	/// Shows the undo history browser with this history from the specified canvas.
	/// </summary>
	public static global::Eto.Forms.Form ShowHistory(UI.Canvas.Canvas canvas) => ShowHistory(new HistoryBrowser(canvas), canvas.ParentWindow);

	/// <summary>
	/// Shows the form non-modally and returns it, so the caller can keep or close it.
	/// </summary>
	static global::Eto.Forms.Form ShowHistory(HistoryBrowser browser, global::Eto.Forms.Window owner)
	{
		var form = new global::Eto.Forms.Form()
		{
			Title = "Grasshopper Undo/Redo History",
			Owner = owner,
			Content = browser,
			Width = 400,
			Height = 500,
			Maximizable = false,
			Minimizable = false,
			ShowInTaskbar = false
		};

		form.Show();
		return form;
	}
	#endregion

	#region Main methods
	/// <summary>
	/// A new record is normally added as the primary child of FirstUndo, or of Root when nothing is
	/// done. It becomes FirstUndo, and FirstRedo is cleared. Events fire outside the lock.
	/// </summary>
	public void Do(Record record)
	{
		if (record is null) throw new ArgumentNullException(nameof(record));

		Node node;
		lock (_lock)
		{
			if (FirstUndo is not null)
			{
				node = FirstUndo;
				// When the record extends the latest done record, no node is created. Only the
				// document is marked modified, and no NodeAdded or Modified event is raised.
				if (record.Extends(node.Record))
				{
					Document.Modify();
					return;
				}
			}
			else
				node = Root;

			node = node.AddPrimaryChild(record);
			_map.Add(node.Id, node);

			FirstUndo = node;
			FirstRedo = null;
		}

		Document.Modify();
		OnAdded(node);
	}

	/// <summary>
	/// These overloads wrap actions in a new Record. Unlike Do(Record), they silently ignore null
	/// or empty input instead of throwing.
	/// </summary>
	public void Do(VerbNoun name, Action action)
	{
		if (action is not null)
			Do(new Record(name, action));
	}

	public void Do(VerbNoun name, ActionList actions)
	{
		if (actions is not null && actions.Count > 0)
			Do(new Record(name, actions.ToArray()));
	}

	public void Do(VerbNoun name, params Action[] actions)
	{
		if (!actions.IsNullOrEmpty())
			Do(new Record(name, actions));
	}

	public void Do(VerbNoun name, IEnumerable<Action> actions)
	{
		if (actions is not null)
		{
			var array = actions.ToArray();
			if (!array.IsNullOrEmpty())
				Do(new Record(name, array));
		}
	}

	/// <summary>
	/// Each effect group reacts to either its Expire or its Invalidate flag. Several groups can
	/// fire for one response.
	/// </summary>
	void AutoResponse(Effects response)
	{
		if (response.HasFlag(Effects.ExpireLayout) || response.HasFlag(Effects.InvalidateLayout))
			UI.Editor.Instance?.Canvas.Invalidate();

		if (response.HasFlag(Effects.ExpireSolution) || response.HasFlag(Effects.InvalidateSolution))
			Document.Solution.Start();

		if (response.HasFlag(Effects.ExpireDisplay) || response.HasFlag(Effects.InvalidateDisplay))
			Document.Display.UpdateDisplay();
	}

	public void Undo()
	{
		lock (_lock)
		{
			// Does nothing when no step is done. Otherwise the undone node becomes FirstRedo and
			// its parent becomes FirstUndo, or null when that parent is Root.
			if (FirstUndo is not { } node) return;

			node.Record.Undo(Document);
			FirstRedo = node;
			FirstUndo = node.ParentIfNotRoot;

			AutoResponse(node.Record.Response);
		}

		OnUndone();
	}

	public void Redo()
	{
		lock (_lock)
		{
			// Redoes FirstRedo, makes it FirstUndo and moves FirstRedo to its primary child, which
			// may be null.
			if (FirstRedo is not { } node) return;

			node.Record.Redo(Document);
			FirstUndo = node;
			FirstRedo = node.PrimaryChild;

			AutoResponse(node.Record.Response);
		}

		OnRedone();
	}

	public void Undo(Node node)
	{
		// Only a done node, or Root, can be undone to. Root means undo everything on the chain.
		if (!node.IsRoot && node.Record.State == State.Redo) return;

		var d = node.YoungestPrimaryUndoDescendant;
		var response = Effects.None;

		lock (_lock)
		{
			// Undoes from the youngest done primary descendant upward, including node itself.
			// Responses are OR-ed so the UI refresh happens once. Example: A→B→C all done, Undo(A)
			// undoes C, B and A, leaving FirstRedo A and FirstUndo null. Root is never undone.
			while (d is not null && !d.IsRoot)
			{
				d.Record.Undo(Document);
				response |= d.Record.Response;

				FirstRedo = d;
				FirstUndo = d.Parent.IsRoot ? null : d.Parent;

				if (ReferenceEquals(node, d))
					break;

				d = d.Parent;
			}
		}

		AutoResponse(response);
		OnUndone();
	}

	public void Redo(Node node)
	{
		// Only an undone, non-root node can be redone to.
		if (node.Record.State == State.Undo) return;
		if (node.IsRoot) return;

		var iu = 0;
		var ir = 0;
		var response = Effects.None;

		// The walk starts from the last done step, else from the root, which stays done.
		var path = FindShortestPath(FirstUndo ?? Root, node);
		if (path.IsNullOrEmpty()) return;

		// Along the path, a done node that is not an ancestor of the target belongs to the branch
		// being left, so it is undone. Undone nodes are redone, and done ancestors stay as they
		// are. Example: Root→A→B done with A's secondary child X undone; redoing X gives path B,
		// A, X, which undoes B, keeps A and redoes X.
		for (var i = 0; i < path.Length; i++)
		{
			switch (path[i].Record.State)
			{
				case State.Undo when !path[i].IsDescendantNode(node):
					iu++;
					path[i].Record.Undo(Document);
					response |= path[i].Record.Response;
					break;

				case State.Redo:
					ir++;
					path[i].Record.Redo(Document);
					response |= path[i].Record.Response;
					break;
			}
		}

		// Promotes the target and each of its ancestors within their parents, so the branch just
		// redone becomes the primary chain that UpdateFirstFields walks.
		var n = node;
		var preventRedrawing = false;
		while (n is not null)
		{
			if (n.Parent is { } parent)
				preventRedrawing |= parent.PromoteChild(n);

			n = n.Parent;
		}
		UpdateFirstFields();

		AutoResponse(response);

		if (iu > 0) OnUndone();
		if (ir > 0) OnRedone();

		// Raised only when at least one PromoteChild call returned true.
		if(preventRedrawing)
			Modified?.Invoke(this, new UndoEventArgs(this));
	}


	/// <summary>
	/// Find youngest common ancestor between two nodes.
	/// The returned ancestor may be one of the two nodes, the root node or a different common ancestor.
	/// </summary>
	internal Node? FindCommonAncestor(Node a, Node b)
	{
		// If b lies under a, the answer is a. Otherwise b climbs until it reaches a node that has
		// a beneath it. Null means no node on b's line of parents has a beneath it.
		if (a.IsDescendantNode(b))
			return a;

		while (b is not null)
		{
			if (b.IsDescendantNode(a))
				return b;

			b = b.Parent;
		}

		return null;
	}

	/// <summary>
	/// Returns the nodes from a to b inclusive, climbing from a and then descending to b. Example:
	/// a=B, b=X under common A gives B, A, X. When a and b have no common ancestor, the result is
	/// an empty array.
	/// </summary>
	internal Node[] FindShortestPath(Node a, Node b)
	{
		var list = new List<Node>();

		if (a == b)
			list.Add(a);

		else if (a.IsDescendantNode(b))
		{
			while (true)
			{
				list.Add(b);
				if (a == b) break;

				b = b.Parent;
			}

			list.Reverse();
		}

		else if (b.IsDescendantNode(a))
		{
			while (true)
			{
				list.Add(a);
				if (a == b) break;

				a = a.Parent;
			}
		}

		else
		{
			var common = FindCommonAncestor(a, b);
			if (common is null)
				return [];

			var bPath = new List<Node>();

			while (true)
			{
				// Collects a up to and including the common ancestor. The list is then reused to
				// collect b's side below the common ancestor, which is reversed to run downward.
				bPath.Add(a);
				if (a == common) break;

				a = a.Parent;
			}
			list.AddRange(bPath);
			bPath.Clear();

			while (true)
			{
				if (b == common) break;

				bPath.Add(b);
				b = b.Parent;
			}

			bPath.Reverse();

			list.AddRange(bPath);
		}

		return list.ToArray();
	}

	public IEnumerable<Action> UndoActions
	{
		get
		{
			// Lists the actions of done records, youngest node first, in index order within each
			// record.
			foreach (var node in CentralUndoSequence)
				for (var i = 0; i < node.Record.Count; i++)
					yield return node.Record[i];
		}
	}

	public IEnumerable<T> UndoActionsOfType<T>() where T : Action
	{
		foreach (var node in CentralUndoSequence)
			for (var i = 0; i < node.Record.Count; i++)
				if (node.Record[i] is T ca)
					yield return ca;
	}

	public IEnumerable<Action> RedoActions
	{
		get
		{
			// Lists the actions of the next undone records along the primary chain, starting at
			// FirstRedo.
			foreach (var node in CentralRedoSequence)
				for (var i = 0; i < node.Record.Count; i++)
					yield return node.Record[i];
		}
	}

	public IEnumerable<T> RedoActionsOfType<T>() where T : Action
	{
		foreach (var node in CentralRedoSequence)
			for (var i = 0; i < node.Record.Count; i++)
				if (node.Record[i] is T ca)
					yield return ca;
	}

	public Actions.CreateObjectAction? FindCreationAction(Guid instanceId)
	{
		// Searches youngest first, so the most recent matching creation on the done chain wins.
		foreach (var action in UndoActionsOfType<Actions.CreateObjectAction>())
			if (action.InstanceId == instanceId)
				return action;

		return null;
	}

	public Actions.DeleteObjectAction? FindDeletionAction(Guid instanceId)
	{
		foreach(var action in UndoActionsOfType<Actions.DeleteObjectAction>())
			if (action.InstanceId == instanceId)
				return action;

		return null;
	}

	public Record? FindDeletionRecord(Guid instanceId)
	{
		// Matches on ObjectId rather than InstanceId, and returns the whole record containing the
		// deletion.
		foreach (var node in CentralUndoSequence)
			for (var i = 0; i < node.Record.Count; i++)
				if (node.Record[i] is Actions.DeleteObjectAction delete && delete.ObjectId == instanceId)
					return node.Record;

		return null;
	}
	#endregion

	/// <summary>
	/// Static, so one Proceed in ProceedWithModification silences the warning for every history in
	/// the process.
	/// </summary>
	static bool WarnAboutManualChanges = true;
}
