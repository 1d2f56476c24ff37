
namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Represents an aspect of a tree node.
  /// </summary>
  public interface ISearchTreeItem : IBinder
  {
    #region Public API

    /// <summary>
    /// Gets or sets the selection state of the item.
    /// </summary>
    bool IsSelected { get; set; }

    #endregion
  }
}
