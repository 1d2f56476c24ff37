/*
 * Records the result of one attempt to restore a missing plugin. It holds the requirement, which
 * must not be null, the outcome, and an optional package name and detail. Success is true only for
 * the Restored outcome. ToString turns the outcome into a message for the user, but Detail does
 * not appear in that message.
 */
using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// The outcome of an attempt to restore a missing plugin.
  /// </summary>
  public sealed class RestoreReport
  {
    internal RestoreReport(PluginRequirement requirement, RestoreOutcome outcome, string packageName = null, string detail = null)
    {
      Requirement = requirement ?? throw new ArgumentNullException(nameof(requirement));
      Outcome = outcome;
      PackageName = packageName;
      Detail = detail;
    }
    public PluginRequirement Requirement { get; }
    public RestoreOutcome Outcome { get; }
    public string PackageName { get; }
    public string Detail { get; }
    /// <summary>
    /// Whether the plugin was restored.
    /// </summary>
    public bool Success
    {
      get { return Outcome == RestoreOutcome.Restored; }
    }
    public override string ToString()
    {
      // The package name is preferred when one was supplied. Otherwise the requirement's own name
      // is used.
      var name = PackageName ?? Requirement.Name;
      switch (Outcome)
      {
        case RestoreOutcome.Restored:         return "Installed " + name + ".";
        // This message names no plugin, because no source was reachable to search at all.
        case RestoreOutcome.Unavailable:      return "No package sources are available, so nothing could be downloaded.";
        // NotFound always uses the requirement's name, even when a package name was supplied.
        case RestoreOutcome.NotFound:         return Requirement.Name + " was not found on any package server.";
        case RestoreOutcome.AlreadyInstalled: return name + " is already installed but did not load. Grasshopper left the existing installation alone.";
        case RestoreOutcome.DownloadFailed:   return name + " could not be downloaded.";
        case RestoreOutcome.InstallFailed:    return name + " could not be installed.";
        case RestoreOutcome.LoadFailed:       return name + " was installed but would not load.";
        // Any outcome without its own case prints the name followed by the outcome's enum name.
        default:                              return $"{name}: {Outcome}.";
      }
    }
  }
}
