/*
 * Records the editor session: the open code snapshots, which one is active, the project, the
 * language, the selected browser and console trays, and the folders the browser trays point at.
 * Snapshots live in a HashSet, so duplicates collapse and their order is not kept. The & and |
 * operators combine only the snapshot sets and return a new state with every other member at its
 * default. Read and Write round-trip these values by key, skipping defaults, relative URIs and
 * strings that do not convert to a URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Editor.Panels;

using BrowserTrayEnum = RhinoCodeEditor.Editor.Panels.BrowsersTray;
using ConsoleTrayEnum = RhinoCodeEditor.Editor.Panels.ConsoleTray;

namespace RhinoCodeEditor.Editor;

class WorkspaceState : IEquatable<WorkspaceState>, ISerializable
{
    public int? ActiveCodeIndex { get; set; }
    LanguageSpec _languageSpec = LanguageSpec.Any;
    /// <summary>
    /// A null assignment becomes LanguageSpec.Any, so the getter never returns null.
    /// </summary>
    public LanguageSpec LanguageSpec { get => _languageSpec; set => _languageSpec = value ?? LanguageSpec.Any; }
    public Uri Project { get; set; }
    /// <summary>
    /// The getter returns a new list each time, so changes to it do not reach the state. The setter
    /// rebuilds the set, and a null value throws from the HashSet constructor.
    /// </summary>
    public IEnumerable<Snapshot> Codes
    {
        get => _codes.ToList();
        set => _codes = new(value);
    }
    HashSet<Snapshot> _codes = new();
    public BrowsersTray BrowserTray { get; set; } = BrowserTrayEnum.Explorer;
    public ConsoleTray ConsoleTray { get; set; }
    public Uri ExplorerFolder { get; set; }
    public Uri TemplatesFolder { get; set; }
    public Uri TestsFolder { get; set; }
    public Uri ExamplesFolder { get; set; }

    public WorkspaceState() { }
    public WorkspaceState(IEnumerable<Snapshot> codes)
    {
        Codes = codes;
    }
    public static WorkspaceState Empty { get; } = new();

    public static bool operator !=(WorkspaceState left, WorkspaceState right)
    {
        return !(left == right);
    }
    public static bool operator ==(WorkspaceState left, WorkspaceState right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }
    /// <summary>
    /// The result holds only the shared snapshots. For example, left {a, b} and right {b, c} give
    /// {b}, and ActiveCodeIndex, Project and the folders are dropped.
    /// </summary>
    public static WorkspaceState operator &(WorkspaceState left, WorkspaceState right)
    {
        if (left is null || right is null)
        {
            return left ?? right;
        }
        var intersect = new HashSet<Snapshot>(left.Codes);
        intersect.IntersectWith(right.Codes);
        return new WorkspaceState(intersect);
    }
    /// <summary>
    /// For example, {a, b} | {b, c} gives {a, b, c}, with every other member at its default.
    /// </summary>
    public static WorkspaceState operator |(WorkspaceState left, WorkspaceState right)
    {
        if (left is null || right is null)
        {
            return left ?? right;
        }
        var unique = new HashSet<Snapshot>(left._codes);
        unique.UnionWith(right.Codes);
        return new WorkspaceState(unique);
    }
    /// <summary>
    /// The snapshot check requires both instances to hold the same set of codes. LanguageSpec and
    /// the trays are not compared.
    /// </summary>
    public bool Equals(WorkspaceState other)
    {
        if (other is null)
        {
            return false;
        }
        if (ActiveCodeIndex != other.ActiveCodeIndex)
        {
            return false;
        }
        // Two null projects count as equal, and otherwise both must be set and equal as Uri
        // values.
        if (Project is null)
        {
            if (other.Project is not null) return false;
        }
        else
        {
            if (other.Project is null || Project != other.Project) return false;
        }
        // SetEquals ignores order and duplicates, so the same snapshots added in a different order
        // still compare equal.
        if (!_codes.SetEquals(other._codes))
        {
            return false;
        }
        if (!ExplorerFolder.TryEquals(other.ExplorerFolder))
        {
            return false;
        }
        if (!TemplatesFolder.TryEquals(other.TemplatesFolder))
        {
            return false;
        }
        if (!TestsFolder.TryEquals(other.TestsFolder))
        {
            return false;
        }
        if (!ExamplesFolder.TryEquals(other.ExamplesFolder))
        {
            return false;
        }
        return true;
    }
    public override bool Equals(object obj)
    {
        return Equals(obj as WorkspaceState);
    }
    /// <summary>
    /// The hash uses only the active index, the project and the snapshot count, all of which
    /// Equals compares, so states that compare equal have the same hash.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(ActiveCodeIndex, Project, _codes.Count);
    }

    public void Read(IReader reader)
    {
        if (reader.TryRead<LanguageSpec>("languageSpec", out var languageSpec))
            LanguageSpec = languageSpec;
        // A string that ToUri turns into null leaves Project unchanged, and the folder keys below
        // follow the same rule.
        if (reader.TryReadString("project", out var project))
        {
            var uri = project.ToUri();
            if (uri is not null) Project = uri;
        }
        // "active" is read only when "codes" is present, which matches Write emitting it only
        // alongside a non-empty codes array.
        if (reader.TryReadArray("codes", out Snapshot[] snapshots))
        {
            Codes = snapshots;
            if (reader.TryReadInt32("active", out var id))
                ActiveCodeIndex = id;
        }
        if (reader.TryReadEnum("browserTray", out BrowserTrayEnum browserTray))
            BrowserTray = browserTray;
        if (reader.TryReadEnum("consoleTray", out ConsoleTrayEnum consoleTray))
            ConsoleTray = consoleTray;

        if (reader.TryReadString("explorer", out var explorer))
        {
            var uri = explorer.ToUri();
            if (uri is not null) ExplorerFolder = uri;
        }
        if (reader.TryReadString("templates", out var templates))
        {
            var uri = templates.ToUri();
            if (uri is not null) TemplatesFolder = uri;
        }
        if (reader.TryReadString("tests", out var tests))
        {
            var uri = tests.ToUri();
            if (uri is not null) TestsFolder = uri;
        }
        if (reader.TryReadString("examples", out var examples))
        {
            var uri = examples.ToUri();
            if (uri is not null) ExamplesFolder = uri;
        }
    }
    /// <summary>
    /// Defaults are omitted: Any language, the Explorer tray, the Ignore console tray, empty codes
    /// and missing or relative URIs. Reading such output back restores the same defaults.
    /// </summary>
    public void Write(IWriter writer)
    {
        if (LanguageSpec != null && LanguageSpec != LanguageSpec.Any)
            writer.Write("languageSpec", LanguageSpec);
        if (Project is not null && Project.IsAbsoluteUri)
            writer.WriteString("project", Project.AbsoluteUri);
        if (Codes.Any())
        {
            writer.WriteArray("codes", Codes);
            if (ActiveCodeIndex.HasValue)
                writer.WriteInt32("active", ActiveCodeIndex.Value);
        }
        if (BrowserTray != BrowserTrayEnum.Explorer)
            writer.WriteEnum("browserTray", BrowserTray);
        if (ConsoleTray != ConsoleTrayEnum.Ignore) {
            writer.WriteEnum("consoleTray", ConsoleTray);
        }

        if (ExplorerFolder is not null && ExplorerFolder.IsAbsoluteUri)
            writer.WriteString("explorer", ExplorerFolder.AbsoluteUri);
        if (TemplatesFolder is not null && TemplatesFolder.IsAbsoluteUri)
            writer.WriteString("templates", TemplatesFolder.AbsoluteUri);
        if (TestsFolder is not null && TestsFolder.IsAbsoluteUri)
            writer.WriteString("tests", TestsFolder.AbsoluteUri);
        if (ExamplesFolder is not null && ExamplesFolder.IsAbsoluteUri)
            writer.WriteString("examples", ExamplesFolder.AbsoluteUri);
    }
}
