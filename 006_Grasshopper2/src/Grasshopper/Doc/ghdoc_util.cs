/*
 * Event data for an autosave request about one document object, plus enums naming autosave
 * reasons, autosave outcomes and backup methods. The object, reason and id are fixed at
 * construction, while the result starts at None and can be changed by SetResult.
 */
namespace Grasshopper.Doc
{
  public class ObjectAutosaveEventArgs : System.EventArgs
  {
    readonly AutosaveReason _reason;
    AutosaveResult _result;

    /// <summary>
    /// A null object throws ArgumentNullException, but reason and id are stored unchecked.
    /// </summary>
    public ObjectAutosaveEventArgs(IDocumentObject @object, AutosaveReason reason, System.Guid id)
    {
      if(@object is null)
        throw new System.ArgumentNullException(nameof(@object));
      Object = @object;
      _reason = reason;
      Id = id;
      _result = AutosaveResult.None;
    }

    public IDocumentObject Object { get; }
    public System.Guid Id { get; }

    public AutosaveReason Reason => _reason;

    public AutosaveResult Result => _result;

    /// <summary>
    /// Each call replaces the earlier value, so the last caller's result is the one Result returns.
    /// </summary>
    public void SetResult(AutosaveResult result)
    {
      _result = result;
    }
  }

  public enum AutosaveReason
  {
    Unknown,
    WireChange,
    WiresAdded,
    WiresRemoved,
    WiresMoved,
    PreviewOn,
    PreviewOff,
    EnabledOn,
    EnabledOff,
    TransientOn,
    TransientOff,
    ObjectsAdded,
    ObjectsRemoved,
    ObjectChanged,
    ExpressionChanged,
    ClusterCreated,
    ClusterDestroyed,
    ClusterChanged
  }

  public enum AutosaveResult
  {
    None,
    NoDocument,
    IgnoredBecauseOfId,
    IgnoredBecauseOfReason,
    SaveAttempted
  }

  public enum SaveMethod
  {
    /// <summary>
    /// Default is set to -1, so the members after it count up from 0, starting with NoBackup.
    /// </summary>
    Default = -1,
    NoBackup,
    ChildFolderBackup,
    SameFolderBackup,
    UserFolderBackup
  }
}
