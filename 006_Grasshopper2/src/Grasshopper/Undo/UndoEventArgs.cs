using System;

namespace Grasshopper.Undo
{
  /// <summary>
  /// Provides data for <see cref="History"/> related undo events.
  /// </summary>
  public sealed class UndoEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoEventArgs"/> class.
    /// </summary>
    public UndoEventArgs(History history)
    {
      // A null history is rejected, so handlers can always read History.
      History = history ?? throw new ArgumentNullException(nameof(history));
    }

    /// <summary>
    /// The history that was engaged in the undo action.
    /// </summary>
    public History History
    {
      get;
    }
  }

  /// <summary>
  /// Provides data for <see cref="History"/> related, node based, undo events.
  /// </summary>
  public sealed class UndoNodeEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoNodeEventArgs"/> class.
    /// </summary>
    public UndoNodeEventArgs(History history, Node node)
    {
      // Both the history and the node are required. Null for either throws.
      History = history ?? throw new ArgumentNullException(nameof(history));
      Node = node ?? throw new ArgumentNullException(nameof(node));
    }

    /// <summary>
    /// The history that triggered the event.
    /// </summary>
    public History History
    {
      get;
    }

    /// <summary>
    /// The node instance that triggered the event.
    /// </summary>
    public Node Node
    {
      get;
    }
  }

  /// <summary>
  /// Provides data for <see cref="History"/> related node move events.
  /// </summary>
  public sealed class UndoNodeMovedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoNodeMovedEventArgs"/> class.
    /// </summary>
    public UndoNodeMovedEventArgs(History history, Node[] nodes, Node oldParent, Node newParent)
    {
      // All four arguments are required. The nodes array is stored as passed, not copied.
      History = history ?? throw new ArgumentNullException(nameof(history));
      Nodes = nodes ?? throw new ArgumentNullException(nameof(nodes));
      OldParent = oldParent ?? throw new ArgumentNullException(nameof(oldParent));
      NewParent = newParent ?? throw new ArgumentNullException(nameof(newParent));
    }

    /// <summary>
    /// The history that triggered the event.
    /// </summary>
    public History History
    {
      get;
    }

    /// <summary>
    /// The node instanced being moved.
    /// </summary>
    public Node[] Nodes
    {
      get;
    }

    /// <summary>
    /// The old parent node.
    /// </summary>
    public Node OldParent
    {
      get;
    }

    /// <summary>
    /// The new parent node.
    /// </summary>
    public Node NewParent
    {
      get;
    }
  }
}
