using System;
using Eto.Forms;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Contextual information about a Plugin Store item.
  /// </summary>
  public sealed class PluginStoreEventArgs : EventArgs
  {
    /// <summary>
    /// Store and location are required; either item may be null.
    /// </summary>
    public PluginStoreEventArgs(PluginStore store, string location, ITreeGridItem oldItem, ITreeGridItem newItem)
    {
      Store = store ?? throw new ArgumentNullException(nameof(store));
      Location = location ?? throw new ArgumentNullException(nameof(location));
      OldItem = oldItem;
      NewItem = newItem;
    }
    /// <summary>
    /// The user interface within which the event arguments originated.
    /// </summary>
    public PluginStore Store { get; }
    public string Location { get; }
    /// <summary>
    /// The Plugin Store item which was previously selected.  May be null if no
    /// previous selection existed.
    /// </summary>
    public ITreeGridItem OldItem { get; }
    /// <summary>
    /// The Plugin Store item which is about to become selected.  May be null if the
    /// selection was cleared.
    /// </summary>
    public ITreeGridItem NewItem { get; }
  }
}
