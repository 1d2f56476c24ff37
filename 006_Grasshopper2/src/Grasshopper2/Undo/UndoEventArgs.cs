namespace Grasshopper2.Undo
{
  /// <summary>
  /// Provides information about <see cref="Undo.History"/> events.
  /// </summary>
  public sealed class UndoEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoEventArgs"/> class.
    /// </summary>
    /// <param name="history"><inheritdoc cref="History" path="/summary"/></param>
    /// <exception cref="ArgumentNullException"><paramref name="history"/> is <c>null</c>.</exception>
    public UndoEventArgs(History history) =>
      History = history ?? throw new ArgumentNullException(nameof(history));

    /// <summary>
    /// <inheritdoc cref="History" path="/summary"/>
    /// </summary>
    public History History { get; }
  }
}
