using System;

using Grasshopper.Diagnostics;

namespace Grasshopper.Framework {
  /// <summary>
  /// Represents data associated with a Plugin event.
  /// </summary>
  public sealed class PluginEventArgs: EventArgs {

    /// <summary>
    /// State may be null, but a null location throws.
    /// </summary>
    public PluginEventArgs(Plugins state, string location) {
      Location = location ?? throw new ArgumentNullException("location");
      State = state;
    }

    public string Location { get; }

    public Plugins State { get; }
  }
}
