namespace Grasshopper2.Doc
{
  /// <summary>
  /// External object interface that is notified when an object with this interface is removed from the document.
  /// </summary>
  public interface IRemovalAware
  {
    /// <summary>
    /// Called before removal so cleanup can go into the same undo action list.
    /// </summary>
    void PrepareForRemoval(Undo.ActionList actions);
  }
}
