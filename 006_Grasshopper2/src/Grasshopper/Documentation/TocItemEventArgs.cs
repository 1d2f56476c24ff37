/*
 * Carries one table-of-contents item with an event, and the constructor throws
 * ArgumentNullException on null.
 */
using System;

namespace Grasshopper.Documentation
{
  sealed class TocItemEventArgs : EventArgs
  {
    public TocItemEventArgs(TocItem item)
    {
      Item = item ?? throw new ArgumentNullException(nameof(item));
    }

    public TocItem Item { get; }
  }
}
