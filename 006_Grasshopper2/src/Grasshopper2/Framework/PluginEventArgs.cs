using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Event information for plugin events.
  /// </summary>
  public sealed class PluginEventArgs : EventArgs
  {
    /// <summary>
    /// Creates a new plugin event information class.
    /// </summary>
    /// <param name="state">The plugin state.</param>
    /// <param name="location">Location of the plugin.</param>
    public PluginEventArgs(Plugins state, string location)
    {
      // State may be any value, but the location is required because handlers match plugins by
      // path.
      Location = location ?? throw new ArgumentNullException(nameof(location));
      State = state;
    }
    /// <summary>
    /// Gets the location of the plugin.
    /// </summary>
    public string Location { get; }
    /// <summary>
    /// Gets the plugin state.
    /// </summary>
    public Plugins State { get; }
  }
}
