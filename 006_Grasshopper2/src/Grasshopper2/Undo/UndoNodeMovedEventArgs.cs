namespace Grasshopper2.Undo
{
  /// <summary>
  /// Provides information about <see cref="Undo.Node"/> events.
  /// </summary>
  public sealed class UndoNodeMovedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoNodeMovedEventArgs"/> class.
    /// </summary>
    /// <param name="history"><inheritdoc cref="History" path="/summary"/></param>
    /// <param name="nodes"><inheritdoc cref="Nodes" path="/summary"/></param>
    /// <param name="oldParent"><inheritdoc cref="OldParent" path="/summary"/></param>
    /// <param name="newParent"><inheritdoc cref="NewParent" path="/summary"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="history"/> is <c>null</c>.
    /// <paramref name="nodes"/> is <c>null</c>.
    /// <paramref name="oldParent"/> is <c>null</c>.
    /// <paramref name="newParent"/> is <c>null</c>.
    /// </exception>
    public UndoNodeMovedEventArgs(History history, Node[] nodes, Node oldParent, Node newParent)
    {
      // Every argument is required; a node with no parent cannot be described by this event.
      History = history ?? throw new ArgumentNullException(nameof(history));
      // The array is held as given, not copied, so changes made by the caller after construction
      // show up in the event.
      Nodes = nodes ?? throw new ArgumentNullException(nameof(nodes));
      OldParent = oldParent ?? throw new ArgumentNullException(nameof(oldParent));
      NewParent = newParent ?? throw new ArgumentNullException(nameof(newParent));
    }

    /// <summary>
    /// <inheritdoc cref="Undo.History"  path="/summary"/>
    /// </summary>
    public History History { get; }

    /// <summary>
    /// <inheritdoc cref="Moment.NodesAffected" path="/summary"/>
    /// </summary>
    public Node[] Nodes { get; }

    /// <summary>
    /// Gets the old <see cref="Undo.Node"/> parent of the <see cref="Nodes"/>.
    /// </summary>
    public Node OldParent { get; }

    /// <summary>
    /// Gets the new <see cref="Undo.Node"/> parent of the <see cref="Nodes"/>.
    /// </summary>
    public Node NewParent { get; }
  }
}
