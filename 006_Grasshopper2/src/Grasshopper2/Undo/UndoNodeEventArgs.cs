namespace Grasshopper2.Undo
{
  /// <summary>
  /// Provides information about <see cref="Undo.Node"/> events.
  /// </summary>
  public sealed class UndoNodeEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoNodeEventArgs"/> class.
    /// </summary>
    /// <param name="history"><inheritdoc cref="History" path="/summary"/></param>
    /// <param name="node"><inheritdoc cref="Node" path="/summary"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="history"/> is <c>null</c>.
    /// <paramref name="node"/> is <c>null</c>.
    /// </exception>
    public UndoNodeEventArgs(History history, Node node)
    {
      // Both arguments are checked before anything else, so a half-built instance is never handed
      // to a handler.
      History = history ?? throw new ArgumentNullException(nameof(history));
      Node = node ?? throw new ArgumentNullException(nameof(node));
    }

    /// <summary>
    /// <inheritdoc cref="Undo.History"  path="/summary"/>
    /// </summary>
    public History History { get; }

    /// <summary>
    /// <inheritdoc cref="Undo.Node" path="/summary"/>
    /// </summary>
    public Node Node { get; }
  }
}
