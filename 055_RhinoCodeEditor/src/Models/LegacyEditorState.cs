using System;
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using Snapshot = Rhino.Runtime.Code.Editor.Models.Snapshot;

namespace RhinoCodeEditor.Models
{
  /// <summary>
  /// Represents a session's state for an code editor in RhinoCode, containing metadata
  /// used for deserialization.
  /// </summary>
  public class LegacyEditorState : LegacyEditorSurrogate
  {
    /// <summary>
    /// State with no codes, no active index and no folders.
    /// </summary>
    static public LegacyEditorState Empty() => new LegacyEditorState();

    /// <summary>
    /// Constructor that allows specifying code.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public LegacyEditorState(IEnumerable<Snapshot> codes)
    {
      // Copies the input into a set, so duplicate snapshots are dropped. A null sequence throws.
      Codes = new HashSet<Snapshot>(codes);
    }
    
    /// <summary>
    /// Public constructor for serialization.
    /// </summary>
    [DataConstructor]
    public LegacyEditorState()
    { }

    /// <summary>
    /// The tray shown in the sidebar.
    /// </summary>
    public BrowserTray BrowserTray { get; set; } = BrowserTray.Explorer;

    /// <summary>
    /// The index of the active code in the codes.
    /// </summary>
    public int? ActiveCodeIndex { get; set; } = null;

    /// <summary>
    /// The collection of codes.
    /// </summary>
    public IEnumerable<Snapshot> Codes { get; protected set; } = Array.Empty<Snapshot>();

    /// <summary>
    /// The tray shown in the console.
    /// </summary>
    public ConsoleTray ConsoleTray { get; set; }

    /// <summary>
    /// The active project, if available.
    /// </summary>
    public Uri Project { get; protected set; } = null;

    /// <summary>
    /// The folder currently show in the explorer, if available.
    /// </summary>
    public Uri ExplorerFolder { get; protected set; } = null;

    /// <summary>
    /// The templates folder currently show in the explorer, if available.
    /// </summary>
    public Uri TemplatesFolder { get; protected set; } = null;

    /// <summary>
    /// The examples folder currently show in the explorer, if available.
    /// </summary>
    public Uri ExamplesFolder { get; protected set; } = null;

    /// <summary>
    /// The tests folder currently show in the explorer, if available.
    /// </summary>
    public Uri TestsFolder { get; protected set; } = null;

    // Serialization.
    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      // A string that does not convert to a Uri leaves Project null rather than failing the read.
      if (reader.TryReadString("project", out var project))
      {
        if (project.ToUri() is { } projectUri)
          Project = projectUri;
      }
      
      // State.
      if (reader.TryReadArray("codes", out Snapshot[] codes))
      {
        // The active index is read only when codes were read, because it indexes into them. It is
        // not checked against the array length here.
        Codes = codes;
        if (reader.TryReadInt32("active", out var activeCodeIndex))
          ActiveCodeIndex = activeCodeIndex;
      }

      // A missing or unparsable tray name keeps the current tray: Explorer for browserTray, the
      // default enum value for consoleTray.
      if (reader.TryReadEnum("browserTray", out BrowserTray browserTray))
        BrowserTray = browserTray;

      if (reader.TryReadEnum("consoleTray", out ConsoleTray consoleTray))
        ConsoleTray = consoleTray;
      
      // Environs.
      if (reader.TryReadString("explorer", out var explorer))
      {
        if (explorer.ToUri() is { } explorerFolder)
          ExplorerFolder = explorerFolder;
      }

      if (reader.TryReadString("templates", out var templates))
      {
        if (templates.ToUri() is { } templatesFolder)
          TemplatesFolder = templatesFolder;
      }
      
      if (reader.TryReadString("tests", out var tests))
      {
        if (tests.ToUri() is { } testsFolder)
          TestsFolder = testsFolder;
      }
      
      if (reader.TryReadString("examples", out var examples))
      {
        if (examples.ToUri() is { } examplesFolder)
          ExamplesFolder = examplesFolder;
      }
    }
  }
}
