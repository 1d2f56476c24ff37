using System;

namespace Grasshopper.Undo
{
  /// <summary>
  /// Represents an undo exceptional condition such as repeated undo of a record.
  /// Unless thrown from within an actual undo/redo action, this exception is mostly
  /// irrelevant as all undo/redo mechanisms ensure that records are only undone or
  /// redone once until it is re-done or re-undone.
  /// </summary>
  public sealed class UndoException : Exception
  {
    /// <summary>
    /// The message which is displayed when an attempt is made to undo a record the second time.
    /// </summary>
    public static UndoException CannotUndo => new UndoException("A state which has already been undone, can not be undone again.");

    /// <summary>
    /// The message which is displayed when an attempt is made to redo a record the second time.
    /// </summary>
		public static UndoException CannotRedo => new UndoException("A state which has already been redone, can not be redone again.");

    /// <summary>
    /// An undo action failed because it was lacking the necessary data to undo the action.
    /// This exception can be used to indicate a programming flaw with an action, rather
    /// than a structural difference between the document and its current state.
    /// </summary>
    public static UndoException MissingUndoData => new UndoException("Cannot undo because the undo data is missing.");

    /// <summary>
    /// A redo action failed because it was lacking the necessary data to redo the action.
    /// This exception can be used to indicate a programming flaw with an action, rather
    /// than a structural difference between the document and its current state.
    /// </summary>
		public static UndoException MissingRedoData => new UndoException("Cannot redo because the redo data is missing.");

    /// <summary>
    /// An undo action failed because it was referring to an object that was no longer
    /// part of the document. The document has likely changed to an incompatible new state.
    /// This can happen if an object was removed through other undo records or by custom
    /// grasshopper transactions.
    /// </summary>
		public static UndoException MissingObject => new UndoException("An object associated with an undo/redo action could no longer be found in the document.");

    /// <summary>
    /// An undo/redo action failed because the object associated with it was from a plugin that
    /// is no longer loaded, or it was simply unknown to Grasshopper.
    /// </summary>
    public static UndoException UnknownObject => new UndoException("An object associated with an undo/redo action is not known to Grasshopper.");

    /// <summary>
    /// An undo action failed due to an unexpected incoming object (this exception has limited use,
    /// undo actions try to be stateless so the existence and id of an object is all that matters).
    /// </summary>
		public static UndoException WrongObject => new UndoException("An object associated with an undo/redo action is of the wrong type.");

    /// <summary>
    /// An undo action has associated an object with a document, but that object was not part
    /// of any document. Typically indicates a situation where a transaction happened while
    /// an undo/redo was being appliing, or a bug in an undo action.
    /// </summary>
    public static UndoException NoDocument => new UndoException("An object must be part of a document before it can be used in an undo action.");

    /// <summary>
    /// The static members above build a new instance on every access, so each thrown exception
    /// carries its own stack trace.
    /// </summary>
    public UndoException(string message) : base(message)
    {
    }
  }
}
