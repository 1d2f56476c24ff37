namespace Grasshopper2.Undo
{
  /// <summary>
  /// The exception that is thrown when an undo of redo action fails.
  /// </summary>
  public sealed class UndoException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The error message that explains the exception.</param>
    public UndoException(string message)
      : base(message)
    { }

    /// <summary>
    /// Thrown when a state which has already been undone is attempted to be undone again.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException CannotUndo => new UndoException("A state which has already been undone, can not be undone again.");

    /// <summary>
    /// Thrown when a state which has already been redone is attempted to be redone again.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException CannotRedo => new UndoException("A state which has already been redone, can not be redone again.");

    /// <summary>
    /// Thrown when the undo data is missing from an undo action.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException MissingUndoData => new UndoException("Cannot undo because the undo data is missing.");

    /// <summary>
    /// Thrown when the redo data is missing from an undo action.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException MissingRedoData => new UndoException("Cannot redo because the redo data is missing.");

    /// <summary>
    /// Thrown when an object cannot be found in the document.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException MissingObject => new UndoException("An object associated with an undo/redo action could no longer be found in the document.");

    /// <summary>
    /// Thrown when an object does not exist in the Grasshopper domain.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException UnknownObject => new UndoException("An object associated with an undo/redo action is not known to Grasshopper.");

    /// <summary>
    /// Thrown when an object does not have the right runtime type.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException WrongObject => new UndoException("An object associated with an undo/redo action is of the wrong type.");

    /// <summary>
    /// Thrown when an undo object is not part of a document.
    /// </summary>
    /// <remarks>
    /// <inheritdoc cref="UndoException(string)"/>
    /// </remarks>
    public static UndoException NoDocument => new UndoException("An object must be part of a document before it can be used in an undo action.");
  }
}
