/*
 * Event data carrying an IconState, which the constructor requires to be non-null.
 */
using System;

namespace Grasshopper2.UI.Icon
{
  public class IconStateEventArgs : EventArgs
  {
    public IconStateEventArgs(IconState state)
    {
      this.State = state ?? throw new ArgumentNullException(nameof(state));
    }

    public IconState State { get; }
  }
}
