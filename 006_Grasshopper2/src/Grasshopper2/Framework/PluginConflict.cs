using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Two assemblies that claim to be the same plugin, and the reason one of
  /// them was not loaded.
  /// </summary>
  sealed class PluginConflict
  {
    public PluginConflict(PluginIdentity winner, PluginIdentity loser, ConflictPreference preference)
    {
      Winner = winner ?? throw new ArgumentNullException(nameof(winner));
      Loser = loser ?? throw new ArgumentNullException(nameof(loser));
      Preference = preference;
    }

    /// <summary>
    /// The plugin that was kept.
    /// </summary>
    public PluginIdentity Winner { get; }

    /// <summary>
    /// The plugin that was not loaded.
    /// </summary>
    public PluginIdentity Loser { get; }

    /// <summary>
    /// The rule that settled the collision.
    /// </summary>
    public ConflictPreference Preference { get; }

    /// <summary>
    /// Whether the two were merely the same plugin installed twice. Different
    /// names point at a genuine ID clash.
    /// </summary>
    public bool LikelySamePlugin
    {
      // Compared case-insensitively, so "MyPlugin" and "myplugin" with one ID count as a double
      // install rather than a clash.
      get { return string.Equals(Winner.Name, Loser.Name, StringComparison.OrdinalIgnoreCase); }
    }

    /// <summary>
    /// A sentence a user can act on, naming the location of the kept copy.
    /// </summary>
    public string Describe()
    {
      string winner = Winner.Name + " (" + Winner.Version + ")";
      string loser = Loser.Name + " (" + Loser.Version + ")";

      // Each preference names what decided the outcome; an unlisted value falls through to the
      // generic wording.
      switch (Preference)
      {
        case ConflictPreference.AlreadyLoaded:
          return "The plugin '" + loser + "' was not loaded, because '" + winner
            + "' at \"" + Winner.Location + "\" was already loaded and both share the plugin ID " + Winner.Id + ".";

        // Only this message mentions runtimes, since only this rule depends on them.
        case ConflictPreference.RuntimeMatch:
          return "The plugin '" + loser + "' was not loaded, because it was built for "
            + Loser.Runtime.Describe() + " while '" + winner + "' at \"" + Winner.Location
            + "\" was built for " + Winner.Runtime.Describe() + ", which is what Rhino is currently running.";

        // Winner.Location here is the copy Rhino registered, not the one this application scanned
        // first.
        case ConflictPreference.RhinoRegistered:
          return "The plugin '" + loser + "' was not loaded, because Rhino already uses '" + winner
            + "' from \"" + Winner.Location + "\" and both share the plugin ID " + Winner.Id + ".";

        case ConflictPreference.NewerVersion:
          return "The plugin '" + loser + "' was not loaded, because the newer '" + winner
            + "' at \"" + Winner.Location + "\" shares the same plugin ID " + Winner.Id + ".";

        default:
          return "The plugin '" + loser + "' was not loaded, because '" + winner
            + "' at \"" + Winner.Location + "\" shares the same plugin ID " + Winner.Id + ".";
      }
    }
  }
}
