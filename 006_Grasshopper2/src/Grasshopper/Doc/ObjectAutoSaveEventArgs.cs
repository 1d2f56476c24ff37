using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents event data for Auto-save related events.
  /// </summary>
  public class ObjectAutoSaveEventArgs : EventArgs
  {
    /// <summary>
    /// Reason why the event was raised.
    /// </summary>
    private readonly AutoSaveReason _reason;
    /// <summary>
    /// Auto-save result for the event.
    /// </summary>
    private AutoSaveResult _result;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectAutoSaveEventArgs"/> class.
    /// </summary>
    /// <param name="object">Object and its children that have been auto-saved.</param>
    /// <param name="reason">The reason for Auto-saving.</param>
    /// <param name="id">Id under which the object was saved.</param>
    /// <exception cref="ArgumentNullException">object</exception>
    public ObjectAutoSaveEventArgs(IDocumentObject @object, AutoSaveReason reason, Guid id)
    {
      if (@object is null) { throw new ArgumentNullException(nameof(@object)); }

      Object = @object;
      _reason = reason;
      Id = id;
      _result = AutoSaveResult.Failure;
    }

    /// <summary>
    /// Object and its children that have been auto-saved.
    /// </summary>
    public IDocumentObject Object { get; }

    /// <summary>
    /// Id under which the object was saved.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Reason why the event was raised.
    /// </summary>
    public AutoSaveReason Reason => _reason;

    /// <summary>
    /// Result of the Auto-save operation. Will be <see cref="AutoSaveResult.Failure"/> by default.
    /// </summary>
    public AutoSaveResult Result => _result;

    /// <summary>
    /// Sets the Auto-save result. This is used after a failed write operation or when recovering an object.
    /// </summary>
    /// <param name="result">Result of the operation.</param>
    public void SetResult(AutoSaveResult result)
    {
      _result = result;
    }
  }
}
