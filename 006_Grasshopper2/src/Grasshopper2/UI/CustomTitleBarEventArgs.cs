/*
 * Carries a custom title bar as event data and throws when given a null bar.
 */
using System;

namespace Grasshopper2.UI
{
  public sealed class CustomTitleBarEventArgs : EventArgs
  {
    public CustomTitleBarEventArgs(CustomTitleBar bar)
    {
      Bar = bar ?? throw new ArgumentNullException();
    }

    public CustomTitleBar Bar { get; }
  }
}
