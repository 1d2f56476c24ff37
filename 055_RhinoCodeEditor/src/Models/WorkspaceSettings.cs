/*
 * Serializable models for the editor workspace: a capped, newest-first list of recently opened
 * codes, option flags with merge operators, the session state of open snapshots and folders, and
 * the window style. Each class reads and writes named keys through IReader and IWriter. Most Write
 * methods leave out unset or default values, and Read leaves a property as it is when its key is
 * absent. The option, state and style classes share one pattern: == delegates to Equals, a null
 * operand in &, | or ^ returns the other operand, and Empty holds a default instance. Each
 * RecentCode carries a UTC timestamp, which drives the ordering and trimming in
 * WorkspaceRecentCodes.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Collections;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Settings;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Config;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Storage;
using RhinoCodeEditor.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Models
{
  /// <summary>
  /// Entries sit in a hash set, so order lives only in each entry's TimeStamp; enumeration and
  /// Write both sort newest first and cap at MaxFiles.
  /// </summary>
  public class WorkspaceRecentCodes : IEnumerable<RecentCode>, ISerializable
  {
    /// <summary>
    /// Counts every stored entry, including those that enumeration would skip or cut off past
    /// MaxFiles.
    /// </summary>
    public int Count => m_recentCodes.Count;

    protected HashSet<RecentCode> m_recentCodes = new HashSet<RecentCode>();

    /// <summary>
    /// Caps both enumeration and Write; entries past it stay in the set in memory but are neither
    /// enumerated nor written.
    /// </summary>
    public int MaxFiles { get; set; } = 42;

    [DataConstructor()]
    public WorkspaceRecentCodes() { }

    public WorkspaceRecentCodes(IEnumerable<RecentCode> codes)
    {
      m_recentCodes = new HashSet<RecentCode>(codes);
    }

    /// <summary>
    /// Codes without a Uri are ignored. Removing a matching entry before adding lets the new
    /// RecentCode, stamped with the current UTC time, take its place and sort as newest.
    /// </summary>
    public void Register(Code code)
    {
      var uri = code.Uri;
      if (uri is null) { return; }

      var existingCode = m_recentCodes.FirstOrDefault(rc => rc.Equals(code));

      if (existingCode is not null)
      {
        m_recentCodes.Remove(existingCode);
      }

      m_recentCodes.Add(new RecentCode(code.Language.Id.LanguageFamilyMajorSpec, uri));
    }

    public void Clear()
    {
      m_recentCodes.Clear();
    }

    System.Collections.IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    /// <summary>
    /// Yields newest first, skipping entries whose language is Any or that StorageSites does not
    /// find, and stops once MaxFiles entries have been yielded. Example: MaxFiles 42 and 50
    /// entries, of which 3 are not found, returns the 42 newest of the remaining 47. The body is
    /// deferred, so the existence check runs again on each enumeration.
    /// </summary>
    public IEnumerator<RecentCode> GetEnumerator()
    {
      int counter = 0;
      foreach (var code in m_recentCodes.OrderByDescending(t => t.TimeStamp)
        .Where(t => t.LanguageSpec != Rhino.Runtime.Code.Languages.LanguageSpec.Any && RhinoCode.StorageSites.Exists(t)))
      {
        // Only yielded entries are counted, so skipped ones do not use up the cap.
        if (counter >= MaxFiles) { break; }

        counter++;
        yield return code;
      }
    }

    /// <summary>
    /// When no array can be read, the current set is kept; otherwise it is replaced, and entries
    /// without a Uri are dropped.
    /// </summary>
    public void Read(IReader reader)
    {
      if (reader.TryReadArray(out RecentCode[] codes))
      {
        m_recentCodes = new HashSet<RecentCode>(codes.Where(r => r.HasUri()));
      }
    }

    public void Write(IWriter writer)
    {
      // Persists the MaxFiles newest entries without the language or existence filter that
      // enumeration applies.
      writer.WriteArray(m_recentCodes.OrderByDescending(t => t.TimeStamp).Take(MaxFiles));
    }
  }


  /// <summary>
  /// Represents custom editor options for the Rhino Code Editor.
  /// </summary>
  /// <remarks>
  /// This class is used to define certain configurations like automatically opening external editors.
  /// It utilizes nullable boolean properties to differentiate between states where the user has explicitly chosen
  /// a particular setting versus when the setting is left to the default.
  /// </remarks>
  public class WorkspaceOptions : IEquatable<WorkspaceOptions>, ISerializable
  {
    /// <summary>
    /// Null means no explicit choice: only flags with a value are written, and the merge operators
    /// treat null as unset.
    /// </summary>
    public bool? ShowBrowser { get; set; } = null;
    public bool? ShowConsole { get; set; } = null;
    public bool? AutoOpenExternEditors { get; set; } = null;
    /// <summary>
    /// Write calls Any on this sequence, so it must not be null; Read stores filters in a HashSet,
    /// which drops duplicates.
    /// </summary>
    public IEnumerable<BrowserFilter> BrowserFilters { get; set; } = Enumerable.Empty<BrowserFilter>();
    public Rhino.Runtime.Code.Editing.EditorOptions EditorOptions { get; set; } = Rhino.Runtime.Code.Editing.EditorOptions.Empty;
    public Rhino.Runtime.Code.Editing.EditorTheme EditorTheme { get; set; } = Rhino.Runtime.Code.Editing.EditorTheme.Empty;
    public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;

    /// <summary>
    /// These checks compare against the Empty values and decide whether Write emits each member.
    /// </summary>
    public bool HasEditorOptions => EditorOptions != Rhino.Runtime.Code.Editing.EditorOptions.Empty;
    public bool HasEditorTheme => EditorTheme != Rhino.Runtime.Code.Editing.EditorTheme.Empty;

    public bool HasEditorLayout => EditorLayout != LayoutOptions.Empty;

    public static bool operator !=(WorkspaceOptions left, WorkspaceOptions right) => !(left == right);
    public static bool operator ==(WorkspaceOptions left, WorkspaceOptions right)
    {
      return left is null ? right is null : left.Equals(right);
    }

    // Creates a new instance with the intersection of two instances.
    public static WorkspaceOptions operator &(WorkspaceOptions left, WorkspaceOptions right)
    {
      if (left is null || right is null)
      {
        return left ?? right;
      }

      // A flag survives only when both sides agree, otherwise it falls back to null, the default
      // of a new instance; for example, true with true gives true, while true with false and null
      // with true both give null. The composite members use their own & operator.
      var intersect = new WorkspaceOptions
      {
        ShowBrowser = (right.ShowBrowser == left.ShowBrowser) ? left.ShowBrowser : new WorkspaceOptions().ShowBrowser,
        ShowConsole = (right.ShowConsole == left.ShowConsole) ? left.ShowConsole : new WorkspaceOptions().ShowConsole,
        AutoOpenExternEditors = (right.AutoOpenExternEditors == left.AutoOpenExternEditors) ? left.AutoOpenExternEditors : new WorkspaceOptions().AutoOpenExternEditors,
        EditorOptions = left.EditorOptions & right.EditorOptions,
        EditorTheme = left.EditorTheme & right.EditorTheme,
        EditorLayout = left.EditorLayout & right.EditorLayout,
      };

      return intersect;
    }

    // Creates a new instance with the union of two instances.
    public static WorkspaceOptions operator |(WorkspaceOptions left, WorkspaceOptions right)
    {
      if (left is null || right is null)
      {
        return left ?? right;
      }

      // The right flag wins whenever it is set, so right overrides left; for example, left true
      // with right null gives true, and left true with right false gives false.
      var union = new WorkspaceOptions
      {
        ShowBrowser = right.ShowBrowser ?? left.ShowBrowser,
        ShowConsole = right.ShowConsole ?? left.ShowConsole,
        AutoOpenExternEditors = right.AutoOpenExternEditors ?? left.AutoOpenExternEditors,
        EditorOptions = left.EditorOptions | right.EditorOptions,
        EditorTheme = left.EditorTheme | right.EditorTheme,
        EditorLayout = left.EditorLayout | right.EditorLayout,
      };

      return union;
    }

    // Creates a new instance with the exclusions of two instances.
    public static WorkspaceOptions operator ^(WorkspaceOptions left, WorkspaceOptions right)
    {
      if (left is null || right is null)
      {
        return left ?? right;
      }

      // For the flags this takes right when set and left otherwise, the same rule as |; only the
      // composite members differ, through their own ^ operator.
      var exclusives = new WorkspaceOptions
      {
        ShowBrowser = right.ShowBrowser.HasValue ? right.ShowBrowser : left.ShowBrowser,
        ShowConsole = right.ShowConsole.HasValue ? right.ShowConsole : left.ShowConsole,
        AutoOpenExternEditors = right.AutoOpenExternEditors.HasValue ? right.AutoOpenExternEditors : left.AutoOpenExternEditors,
        EditorOptions = left.EditorOptions ^ right.EditorOptions,
        EditorTheme = left.EditorTheme ^ right.EditorTheme,
        EditorLayout = left.EditorLayout ^ right.EditorLayout,
      };

      return exclusives;
    }

    public bool Equals(WorkspaceOptions other)
    {
      if (other is null) { return false; }

      // Equality compares the flags and the hash over all flags, options, theme and layout.
      // BrowserFilters is not part of the hash, so it does not affect equality.
      return ShowBrowser == other.ShowBrowser
        && ShowConsole == other.ShowConsole
        && AutoOpenExternEditors == other.AutoOpenExternEditors
        && GetHashCode() == other.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as WorkspaceOptions);
    }

    public override int GetHashCode()
    {
      // Unchecked makes the multiply-and-add wrap on overflow instead of throwing in a checked
      // context. A null flag hashes as 0, the same as false, but Equals tells them apart by
      // comparing the flags directly.
      unchecked
      {
        int hash = 17;
        hash = hash * 23 + ShowBrowser.GetHashCode();
        hash = hash * 23 + ShowConsole.GetHashCode();
        hash = hash * 23 + AutoOpenExternEditors.GetHashCode();
        hash = hash * 23 + EditorOptions.GetHashCode();
        hash = hash * 23 + EditorTheme.GetHashCode();
        hash = hash * 23 + EditorLayout.GetHashCode();
        return hash;
      }
    }

    public virtual void Read(IReader reader)
    {
      // A missing key leaves the property at its current value, normally null or Empty.
      if (reader.TryReadBoolean("browser", out bool browser))
      {
        ShowBrowser = browser;
      }

      // The key terminal is tried before console, while Write only emits console.
      if (reader.TryReadBoolean("terminal", out bool console) ||
          reader.TryReadBoolean("console", out console))
      {
        ShowConsole = console;
      }

      if (reader.TryReadBoolean("autoOpenExtEditors", out bool autoOpen))
      {
        AutoOpenExternEditors = autoOpen;
      }

      if (reader.TryRead("editorOptions", out Rhino.Runtime.Code.Editing.EditorOptions editorOptions))
      {
        EditorOptions = editorOptions;
      }

      if (reader.TryRead("editorTheme", out Rhino.Runtime.Code.Editing.EditorTheme editorTheme))
      {
        EditorTheme = editorTheme;
      }

      if (reader.TryRead("editorLayout", out LayoutOptions editorLayout))
      {
        EditorLayout = editorLayout;
      }

      if (reader.TryReadArray("browserFilters", out BrowserFilter[] filters))
      {
        BrowserFilters = new HashSet<BrowserFilter>(filters);
      }
    }

    public virtual void Write(IWriter writer)
    {
      // Only explicit choices are written, so reading the output into a new instance leaves unset
      // flags null.
      if (ShowBrowser.HasValue)
      {
        writer.WriteBoolean("browser", (bool)ShowBrowser);
      }

      if (ShowConsole.HasValue)
      {
        writer.WriteBoolean("console", (bool)ShowConsole);
      }

      if (AutoOpenExternEditors.HasValue)
      {
        writer.WriteBoolean("autoOpenExtEditors", (bool)AutoOpenExternEditors);
      }

      if (HasEditorOptions)
      {
        writer.Write("editorOptions", EditorOptions);
      }

      if (HasEditorTheme)
      {
        writer.Write("editorTheme", EditorTheme);
      }

      if (HasEditorLayout)
      {
        writer.Write("editorLayout", EditorLayout);
      }

      if (BrowserFilters.Any())
      {
        writer.WriteArray("browserFilters", BrowserFilters);
      }
    }

    /// <summary>
    /// Shared instance with every flag null and each member at its Empty value.
    /// </summary>
    public static WorkspaceOptions Empty { get; } = new WorkspaceOptions();
  }


  /// <summary>
  /// Session state: open code snapshots, the active index, the project, tray choices and browser
  /// folders.
  /// </summary>
  public class WorkspaceState : IEquatable<WorkspaceState>, ISerializable
  {
    private Rhino.Runtime.Code.Languages.LanguageSpec _languageSpec = Rhino.Runtime.Code.Languages.LanguageSpec.Any;
    public int? ActiveCodeIndex { get; set; } = null;
    public Rhino.Runtime.Code.Languages.LanguageSpec LanguageSpec
    {
      get => _languageSpec;
      // A null assignment becomes Any, so the getter never returns null.
      set => _languageSpec = value is not null ? value : Rhino.Runtime.Code.Languages.LanguageSpec.Any;
    }
    public Uri Project { get; set; } = null;
    public IEnumerable<Snapshot> Codes
    {
      // The getter builds a new list on each call, so callers cannot change the internal set
      // through it. The setter copies into a HashSet, which drops duplicates and does not
      // guarantee any ordering.
      get => _codes.ToList();
      set => _codes = new HashSet<Snapshot>(value);
    }
    private HashSet<Snapshot> _codes = new HashSet<Snapshot>();


    public BrowserTray BrowserTray { get; set; } = BrowserTray.Explorer;
    public ConsoleTray ConsoleTray { get; set; } = ConsoleTray.Closed;
    public Uri ExplorerFolder { get; set; } = null;
    public Uri TemplatesFolder { get; set; } = null;
    public Uri TestsFolder { get; set; } = null;
    public Uri ExamplesFolder { get; set; } = null;

    public WorkspaceState() { }

    public WorkspaceState(IEnumerable<Snapshot> codes)
    {
      Codes = codes;
    }

    public static bool operator !=(WorkspaceState left, WorkspaceState right) => !(left == right);
    public static bool operator ==(WorkspaceState left, WorkspaceState right)
    {
      return left is null ? right is null : left.Equals(right);
    }

    // Creates a new instance with the intersection of the codes of two instances.
    public static WorkspaceState operator &(WorkspaceState left, WorkspaceState right)
    {
      if (left is null || right is null)
      {
        return left ?? right;
      }

      // The result holds only the shared codes; the active index, project, trays and folders take
      // their defaults.
      var codes = new HashSet<Snapshot>(left.Codes);
      codes.IntersectWith(right.Codes);

      return new WorkspaceState(codes);
    }

    // Creates a new instance with the union of the codes of two instances.
    public static WorkspaceState operator |(WorkspaceState left, WorkspaceState right)
    {
      if (left is null || right is null)
      {
        return left ?? right;
      }

      // The result holds the codes from both sides and nothing else; every other member takes its
      // default.
      var codes = new HashSet<Snapshot>(left._codes);
      codes.UnionWith(right.Codes);

      return new WorkspaceState(codes);
    }

    public bool Equals(WorkspaceState other)
    {
      if (other is null) { return false; }

      // Don't compare individual browser trees.
      // Besides the Codes enumeration, check the active code index also.
      if (ActiveCodeIndex != other.ActiveCodeIndex) { return false; }
      // Projects are compared only when both are set; one null and one set counts as different.
      if (Project is null)
      {
        if (other.Project is not null) { return false; }
      }
      else
      {
        if (other.Project is null || Project != other.Project) { return false; }
      }
      // The codes must match as sets in both directions. LanguageSpec, the trays and order are
      // ignored.
      if (!_codes.SetEquals(other._codes)) { return false; }

      // If the codes are equal, they may have been just moved around;
      // thus, check the folders as well.
      if (!ExplorerFolder.TryEquals(other.ExplorerFolder)) { return false; }
      if (!TemplatesFolder.TryEquals(other.TemplatesFolder)) { return false; }
      if (!TestsFolder.TryEquals(other.TestsFolder)) { return false; }
      if (!ExamplesFolder.TryEquals(other.ExamplesFolder)) { return false; }

      return true;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as WorkspaceState);
    }

    public override int GetHashCode()
    {
      // Hashes only the active index, the project and the code count, all of which Equals
      // compares, so equal states hash alike.
      return HashCode.Combine(ActiveCodeIndex, Project, _codes.Count);
    }

    public void Read(IReader reader)
    {
      // A key absent from the reader leaves the matching property unchanged.
      if (reader.TryRead("languageSpec", out Rhino.Runtime.Code.Languages.LanguageSpec languageSpec))
      {
        LanguageSpec = languageSpec;
      }

      if (reader.TryReadString("project", out string project))
      {
        // When ToUri returns null, the previous Project is kept; the folder keys below follow the
        // same rule.
        var projectUri = project.ToUri();
        if (projectUri is not null)
        {
          Project = projectUri;
        }
      }

      if (reader.TryReadArray("codes", out Snapshot[] codes))
      {
        Codes = codes;

        // The active index is read only together with codes, matching Write, which emits it only
        // when codes exist.
        if (reader.TryReadInt32("active", out int active))
        {
          ActiveCodeIndex = active;
        }
      }

      if (reader.TryReadEnum("browserTray", out BrowserTray browserTray))
      {
        BrowserTray = browserTray;
      }

      if (reader.TryReadEnum("consoleTray", out ConsoleTray consoleTray))
      {
        ConsoleTray = consoleTray;
      }

      if (reader.TryReadString("explorer", out string workspaceFolder))
      {
        var workspaceUri = workspaceFolder.ToUri();
        if (workspaceUri is not null)
        {
          ExplorerFolder = workspaceUri;
        }
      }

      if (reader.TryReadString("templates", out string templatesFolder))
      {
        var templatesUri = templatesFolder.ToUri();
        if (templatesUri is not null)
        {
          TemplatesFolder = templatesUri;
        }
      }

      if (reader.TryReadString("tests", out string testsFolder))
      {
        var testsUri = testsFolder.ToUri();
        if (testsUri is not null)
        {
          TestsFolder = testsUri;
        }
      }

      if (reader.TryReadString("examples", out string examplesFolder))
      {
        var examplesUri = examplesFolder.ToUri();
        if (examplesUri is not null)
        {
          ExamplesFolder = examplesUri;
        }
      }
    }

    public void Write(IWriter writer)
    {
      // Any is the default and is not written, and a later Read leaves LanguageSpec at Any.
      if (LanguageSpec is not null && LanguageSpec != Rhino.Runtime.Code.Languages.LanguageSpec.Any)
      {
        writer.Write("languageSpec", LanguageSpec);
      }

      // Only absolute URIs are written, as AbsoluteUri strings that Read turns back into URIs with
      // ToUri.
      if (Project is not null && Project.IsAbsoluteUri)
      {
        writer.WriteString("project", Project.AbsoluteUri);
      }

      if (Codes.Any())
      {
        writer.WriteArray("codes", Codes);

        if (ActiveCodeIndex.HasValue)
        {
          writer.WriteInt32("active", (int)ActiveCodeIndex);
        }
      }

      // Trays at their defaults, Explorer and Closed, are left out.
      if (BrowserTray != BrowserTray.Explorer)
      {
        writer.WriteEnum("browserTray", BrowserTray);
      }

      if (ConsoleTray != ConsoleTray.Closed)
      {
        writer.WriteEnum("consoleTray", ConsoleTray);
      }

      if (ExplorerFolder is not null && ExplorerFolder.IsAbsoluteUri)
      {

        writer.WriteString("explorer", ExplorerFolder.AbsoluteUri);
      }

      if (TemplatesFolder is not null && TemplatesFolder.IsAbsoluteUri)
      {
        writer.WriteString("templates", TemplatesFolder.AbsoluteUri);
      }

      if (TestsFolder is not null && TestsFolder.IsAbsoluteUri)
      {
        writer.WriteString("tests", TestsFolder.AbsoluteUri);
      }

      if (ExamplesFolder is not null && ExamplesFolder.IsAbsoluteUri)
      {
        writer.WriteString("examples", ExamplesFolder.AbsoluteUri);
      }
    }

    public static WorkspaceState Empty { get; } = new WorkspaceState();
  }


  /// <summary>
  /// Holds the persisted editor window, and equality depends only on the hash of Window.
  /// </summary>
  public class WorkspaceStyle : IEquatable<WorkspaceStyle>, ISerializable
  {
    public WorkspaceEditorWindow Window { get; set; } = WorkspaceEditorWindow.Empty;

    public static bool operator !=(WorkspaceStyle left, WorkspaceStyle right) => !(left == right);
    public static bool operator ==(WorkspaceStyle left, WorkspaceStyle right)
    {
      return left is null ? right is null : left.Equals(right);
    }

    // Creates a new instance with the intersection of two instances.
    public static WorkspaceStyle operator &(WorkspaceStyle left, WorkspaceStyle right)
    {
      if (left is null || right is null)
      {
        return left ?? right;
      }

      // When neither operand is null, both & and | return a new style whose Window is
      // WorkspaceEditorWindow.Empty, whatever the operands hold.
      return new WorkspaceStyle();
    }

    // Creates a new instance with the union of two instances.
    public static WorkspaceStyle operator |(WorkspaceStyle left, WorkspaceStyle right)
    {
      if (left is null || right is null)
      {
        return left ?? right;
      }

      return new WorkspaceStyle();
    }

    public bool Equals(WorkspaceStyle other)
    {
      if (other is null) { return false; }

      // Two styles are equal whenever their Window hashes match.
      return GetHashCode() == other.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as WorkspaceStyle);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 17;
        hash = hash * 23 + Window.GetHashCode();
        return hash;
      }
    }

    public void Read(IReader reader)
    {
      if (reader.TryRead("window", out WorkspaceEditorWindow window))
      {
        Window = window;
      }
    }

    public void Write(IWriter writer)
    {
      // A Window equal to Empty is not written, so Read leaves the default in place.
      if (Window != WorkspaceEditorWindow.Empty)
      {
        writer.Write("window", Window);
      }
    }

    public static WorkspaceStyle Empty { get; } = new WorkspaceStyle();
  }


  /// <summary>
  /// Storage entry for the recent list that adds a UTC timestamp.
  /// </summary>
  public class RecentCode : Rhino.Runtime.Code.Storage.StorageEntry
  {
    /// <summary>
    /// Holds the construction time until Read finds a timestamp key, so an entry saved without one
    /// sorts as if just created.
    /// </summary>
    public DateTime TimeStamp { get; protected set; } = DateTime.UtcNow;

    [DataConstructor()]
    protected RecentCode() { }

    public RecentCode(Rhino.Runtime.Code.Languages.LanguageSpec language, Uri uri) : base(language, uri) { }


    public override void Read(IReader reader)
    {
      // Language and Uri are read before SetTitle, which uses the just-read Uri; if the language
      // is still Any, SetLanguageSpec is called with no argument.
      this.ReadLanguageSpec(reader, "language");
      this.ReadUri(reader, "uri");

      this.SetTitle(Uri);
      if (LanguageSpec == Rhino.Runtime.Code.Languages.LanguageSpec.Any) { this.SetLanguageSpec(); }
      if (reader.TryReadDateTime("timestamp", out DateTime timestamp)) { TimeStamp = timestamp; }
    }

    public override void Write(IWriter writer)
    {
      this.WriteLanguageSpec(writer, "language");
      this.WriteUri(writer, "uri");
      // The timestamp is always written, so an entry keeps its place in newest-first order after
      // being read back.
      writer.WriteDateTime("timestamp", TimeStamp);
    }
  }
}
