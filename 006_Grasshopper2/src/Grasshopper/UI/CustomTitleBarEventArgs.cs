using System;
using Eto.Drawing;

namespace Grasshopper.UI
{
  /// <summary>
  /// Provides data for a custom titlebar paint job.
  /// </summary>
  public sealed class CustomTitleBarEventArgs : EventArgs
  {
    /// <summary>
    /// Constructs a new instance.
    /// </summary>
    /// <param name="bar">The title bar.</param>
    public CustomTitleBarEventArgs(CustomTitleBar bar) => Bar = bar ?? throw new ArgumentNullException();
    /// <summary>
    /// Gets the current bar instance.
    /// </summary>
    public CustomTitleBar Bar { get; }
  }
}
