using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.UI
{
  /// <summary>
  /// Represents a collection of tree nodes in RhinoCode.
  /// </summary>
  public class TreeCollection : TreeGridItemCollection, IDisposable
  {
    /// <summary>
    /// Refresh this collection with new nodes.
    /// </summary>
    public virtual void Reload(IEnumerable<ITreeGridItem> items)
    {
      // Clears without disposing, so the caller keeps ownership of the old items.
      Clear();
      AddRange(items);
    }

    /// <summary>
    /// Reset this collection while disposing expandables.
    /// </summary>
    public virtual void Reset()
    {
      // Only Expandable items are disposed here. Other items are just removed.
      foreach (var item in Items.OfType<Expandable>())
        item?.Dispose();

      ClearItems();
    }

    /// <inheritdoc />
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Copies to a list first so the items can be disposed while the collection is enumerated.
        Items.OfType<Expandable>().ToList().ForEach(i => i.Dispose());
        Items.Clear();
      }
    }
  }
}
