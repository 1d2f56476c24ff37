/*
 * Event data that carries an icon state; the constructor rejects a null state.
 */
using System;


namespace Grasshopper.UI.Icon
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
