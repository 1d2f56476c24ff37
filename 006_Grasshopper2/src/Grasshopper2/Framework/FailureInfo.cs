/*
 * Describes why a plugin failed to load: a location, a FailureKind, a human-readable reason, an
 * optional exception and, for internal callers, a structured plugin conflict. Two static helpers
 * turn a FailureKind into text. FormatFailureKind gives a lowercase clause ending in a full stop
 * that completes a sentence about the plugin. ExplainFailureKind gives a whole follow-up sentence
 * with a likely cause or remedy. Any kind without a case in either switch falls back to the enum's
 * own name.
 */
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using System;

namespace Grasshopper2.Framework
{
  public class FailureInfo
  {

    /// <summary>
    /// A new instance is built on every access, so two reads are never the same object; its
    /// location becomes "Unknown location" because null is passed.
    /// </summary>
    public static FailureInfo Empty => new(null, "Insufficient information.", FailureKind.None);

    public FailureInfo(string location, string reason, FailureKind kind, Exception exception = null)
    {
      // The reason must contain at least one non-whitespace character: null, "" and "   " all
      // throw, and all throw ArgumentNullException, not ArgumentException.
      if (string.IsNullOrWhiteSpace(reason))
        throw new ArgumentNullException(nameof(reason));
      // Only null is replaced; an empty or whitespace location is stored as given.
      Location = location ?? "Unknown location";
      Reason = reason;
      Exception = exception;
      Kind = kind;
    }

    // Internal-only: carries the structured conflict alongside the
    // human-readable Reason.
    internal FailureInfo(string location, string reason, FailureKind kind, PluginConflict conflict)
      : this(location, reason, kind) => Conflict = conflict;

    public string Location { get; }
    public FailureKind Kind { get; }
    public string Reason { get; }
    public Exception Exception { get; }
    /// <summary>
    /// Set only through the internal four-argument constructor that takes a conflict; every other
    /// instance has null here.
    /// </summary>
    internal PluginConflict Conflict { get; }

    /// <summary>
    /// Returns a predicate such as "was not yet scoped.", so the caller supplies the subject of the
    /// sentence.
    /// </summary>
    internal static string FormatFailureKind(FailureKind kind)
    {
      switch (kind)
      {
        // None maps to success text, so formatting Empty's kind yields "loaded successfully." even
        // though Empty's reason reads "Insufficient information.".
        case FailureKind.None:
          return "loaded successfully.";

        case FailureKind.AlreadyScoped:
          return "was already scoped and primed for loading.";
        case FailureKind.NotYetScoped:
          return "was not yet scoped.";
        case FailureKind.AlreadyFailed:
          return "had already failed once before.";
        case FailureKind.AlreadyLoaded:
          return "has already been successfully loaded.";
        case FailureKind.ExpiredLicense:
          return "has an expired licence.";
        case FailureKind.ConflictingPluginId:
          return "conflicts with another plugin.";
        case FailureKind.VersioningMismatch:
          return "needs a type or an assembly which is not available.";
        case FailureKind.WrongRuntime:
          return "was built for a different .NET runtime than the one Rhino is running.";

        case FailureKind.MissingPluginInfo:
          return "lacked plugin descriptor information.";
        case FailureKind.NotAGrasshopperPlugin:
          return "was not meant to be a Grasshopper plugin.";
        case FailureKind.ExceptedPluginInfo:
          return "crashed during loading.";
        case FailureKind.ExceptedTypeHarvest:
          return "crashed during object instantiation.";
        case FailureKind.LoadAborted:
          return "crashed while completing its loading process.";

        case FailureKind.MissingFile:
          return "could not be found on the disk.";
        case FailureKind.NoFileAccess:
          return "could not be accessed on the disk.";
        case FailureKind.AssemblyNull:
          return "was not associated with an assembly.";
        case FailureKind.AssemblyReflectionOnly:
          return "was associated with a reflection-only assembly.";
        case FailureKind.MissingAssemblyManifest:
          return "has a non-compliant assembly.";
      }

      // Reached for kinds with no case, including any numeric value outside the enum's defined
      // members, which Enum.ToString prints as a number.
      return kind.ToString();
    }

    /// <summary>
    /// Several kinds share one sentence here: the four scoping or loading-state kinds give one
    /// answer, and the three crash kinds give another.
    /// </summary>
    internal static string ExplainFailureKind(FailureKind kind)
    {
      switch (kind)
      {
        case FailureKind.NotYetScoped:
        case FailureKind.AlreadyScoped:
        case FailureKind.AlreadyLoaded:
        case FailureKind.AlreadyFailed:
          // Falls through from the three cases above, so the scoping and loading-state kinds all
          // blame the loading code rather than the plugin.
          return "This means whatever code was responsible for loading it did not follow the correct procedures.";
        case FailureKind.ExpiredLicense:
          return "You'll have to either update your licence or install a newer version of this plugin.";
        case FailureKind.ConflictingPluginId:
          return "You have two different plugins with the same ID. One of these must be removed.";
        case FailureKind.VersioningMismatch:
          return "The plugin was built against a different version of Grasshopper, of Rhino, or of one of its own dependencies. You'll need to either update the plugin or Grasshopper until both are compatible with each other.";
        case FailureKind.WrongRuntime:
          return "Rhino can start in either .NET Framework or .NET Core mode, and a plugin can only be loaded by the mode it was built for. Either install a copy of this plugin for the current mode, or restart Rhino in the other mode.";

        case FailureKind.MissingPluginInfo:
          return "This file may not have been meant as a Grasshopper plugin.";
        case FailureKind.NotAGrasshopperPlugin:
          return "This assembly does not reference any Grasshopper functionality.";
        case FailureKind.ExceptedPluginInfo:
        case FailureKind.ExceptedTypeHarvest:
        case FailureKind.LoadAborted:
          return "The developer of the plugin must fix this crash.";

        case FailureKind.MissingFile:
          return "It's possible the plugin file was deleted from your machine before it could be loaded. Hopefully this was a one-off problem.";
        case FailureKind.NoFileAccess:
          return "The plugin will need to be moved to a folder which allows for the loading of code, or possibly you need to sign in using a more permissive account..";
        case FailureKind.AssemblyNull:
          return "This means some code attempted to load this plugin directly from memory, but did not supply an actual instance of it.";
        case FailureKind.AssemblyReflectionOnly:
          return "This means the code which loaded the plugin assembly chose the wrong mode.";
        case FailureKind.MissingAssemblyManifest:
          return "This may mean the plugin file has been damaged, or maybe the file is not compliant with the .NET framework Grasshopper uses.";
      }

      // None has no case in this switch, so it returns "None" rather than an explanation.
      return kind.ToString();
    }
  }
}
