/*
 * Holds workspace-level editor options. Each toggle is a nullable bool where null means unset, and
 * the nested editor options, theme and layout default to their Empty instances. The operators
 * combine two option sets: & keeps only the toggles both sides agree on, while | and ^ let each
 * toggle the right side has set override the left. The nested options are combined by their own
 * operators, and BrowserFilters is not carried into any operator result. Read and Write handle
 * only values that are set, so an empty instance writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Editing;

namespace RhinoCodeEditor.Editor;

class WorkspaceOptions : IEquatable<WorkspaceOptions>, ISerializable
{
    public bool? ShowBrowser { get; set; }
    public bool? ShowConsole { get; set; }
    public bool? AutoOpenExternEditors { get; set; }
    /// <summary>
    /// These compare against the shared Empty instances, and Write uses them to skip defaults.
    /// </summary>
    public bool HasEditorOptions => EditorOptions != EditorOptions.Empty;
    public bool HasEditorTheme => EditorTheme != EditorTheme.Empty;
    public bool HasEditorLayout => EditorLayout != LayoutOptions.Empty;

    public EditorOptions EditorOptions { get; set; } = EditorOptions.Empty;
    public EditorTheme EditorTheme { get; set; } = EditorTheme.Empty;
    public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;

    /// <summary>
    /// Filled from a HashSet on Read, so duplicate filters collapse.
    /// </summary>
    public IEnumerable<BrowserFilter> BrowserFilters { get; set; } = Enumerable.Empty<BrowserFilter>();

    public static WorkspaceOptions Empty { get; } = new();

    public static bool operator !=(WorkspaceOptions left, WorkspaceOptions right)
    {
        return !(left == right);
    }
    /// <summary>
    /// Two null operands compare equal, and a single null compares unequal.
    /// </summary>
    public static bool operator ==(WorkspaceOptions left, WorkspaceOptions right)
    {
        if (left is null)
        {
            return right is null;
        }
        return left.Equals(right);
    }
    /// <summary>
    /// With one null operand, the other is returned as is, and two nulls give null. A toggle
    /// survives only when both sides hold the same value: true &amp; true gives true, true &amp;
    /// false gives null, and null &amp; true gives null.
    /// </summary>
    public static WorkspaceOptions operator &(WorkspaceOptions left, WorkspaceOptions right)
    {
        if (left is null || right is null)
        {
            return left ?? right;
        }
        var hashes = new WorkspaceOptions()
        {
            ShowBrowser = right.ShowBrowser == left.ShowBrowser ? left.ShowBrowser : null,
            ShowConsole = right.ShowConsole == left.ShowConsole ? left.ShowConsole : null,
            AutoOpenExternEditors = right.AutoOpenExternEditors == left.AutoOpenExternEditors ? left.AutoOpenExternEditors : null,
            EditorOptions = left.EditorOptions & right.EditorOptions,
            EditorTheme = left.EditorTheme & right.EditorTheme,
            EditorLayout = left.EditorLayout & right.EditorLayout,
        };
        return hashes;
    }
    /// <summary>
    /// A toggle the right side has set wins, and otherwise the left value is kept. For example,
    /// right null with left true gives true, and right false with left true gives false.
    /// </summary>
    public static WorkspaceOptions operator |(WorkspaceOptions left, WorkspaceOptions right)
    {
        if (left is null || right is null)
        {
            return left ?? right;
        }
        var union = new WorkspaceOptions()
        {
            ShowBrowser = right.ShowBrowser ?? left.ShowBrowser,
            ShowConsole = right.ShowConsole ?? left.ShowConsole,
            AutoOpenExternEditors = right.AutoOpenExternEditors ?? left.AutoOpenExternEditors,
            EditorOptions = left.EditorOptions | right.EditorOptions,
            EditorTheme = left.EditorTheme | right.EditorTheme,
            EditorLayout = left.EditorLayout | right.EditorLayout
        };
        return union;
    }
    /// <summary>
    /// Toggles resolve exactly as in |, and only the nested options differ, since they use their
    /// own ^ operator.
    /// </summary>
    public static WorkspaceOptions operator ^(WorkspaceOptions left, WorkspaceOptions right)
    {
        if (left is null || right is null)
        {
            return left ?? right;
        }
        var doj = new WorkspaceOptions()
        {
            ShowBrowser = right.ShowBrowser is not null ? right.ShowBrowser : left.ShowBrowser,
            ShowConsole = right.ShowConsole is not null ? right.ShowConsole : left.ShowConsole,
            AutoOpenExternEditors = right.AutoOpenExternEditors is not null ? right.AutoOpenExternEditors : left.AutoOpenExternEditors,
            EditorOptions = left.EditorOptions ^ right.EditorOptions,
            EditorTheme = left.EditorTheme ^ right.EditorTheme,
            EditorLayout = left.EditorLayout ^ right.EditorLayout
        };
        return doj;
    }
    /// <summary>
    /// Equality compares the toggles and hash codes, so BrowserFilters play no part in it. Two
    /// option sets with equal toggles whose hashes collide also compare equal.
    /// </summary>
    public bool Equals(WorkspaceOptions other)
    {
        if (other is null)
        {
            return false;
        }
        return ShowBrowser == other.ShowBrowser
            && ShowConsole == other.ShowConsole
            && AutoOpenExternEditors == other.AutoOpenExternEditors
            && GetHashCode() == other.GetHashCode();
    }
    /// <summary>
    /// Any object that is not a WorkspaceOptions becomes null here and so compares unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return Equals(obj as WorkspaceOptions);
    }
    /// <summary>
    /// An unset toggle adds 0, because Nullable&lt;bool&gt;.GetHashCode returns 0 when there is no
    /// value.
    /// </summary>
    public override int GetHashCode()
    {
        return (((((unchecked(17 * 23)
            + ShowBrowser.GetHashCode()) * 23
            + ShowConsole.GetHashCode()) * 23
            + AutoOpenExternEditors.GetHashCode()) * 23
            + EditorOptions.GetHashCode()) * 23
            + EditorTheme.GetHashCode()) * 23
            + EditorLayout.GetHashCode();
    }
    /// <summary>
    /// Only keys that are present overwrite a property, so reading into an existing instance layers
    /// the values over what it already holds.
    /// </summary>
    public virtual void Read(IReader reader)
    {
        if (reader.TryReadBoolean("browser", out var browser))
            ShowBrowser = browser;
        // The "terminal" key is tried first and "console" only when it is absent, while Write
        // emits only "console".
        if (reader.TryReadBoolean("terminal", out var console) ||
            reader.TryReadBoolean("console", out console))
            ShowConsole = console;
        if (reader.TryReadBoolean("autoOpenExtEditors", out var autoOpenExtEditors))
            AutoOpenExternEditors = autoOpenExtEditors;
        if (reader.TryRead("editorOptions", out EditorOptions options))
            EditorOptions = options;
        if (reader.TryRead("editorTheme", out EditorTheme theme))
            EditorTheme = theme;
        if (reader.TryRead("editorLayout", out LayoutOptions layout))
            EditorLayout = layout;
        if (reader.TryReadArray("browserFilters", out BrowserFilter[] browserFilters))
            BrowserFilters = new HashSet<BrowserFilter>(browserFilters);
    }
    /// <summary>
    /// Each value is written only when set or not Empty, which mirrors Read leaving the defaults in
    /// place for absent keys.
    /// </summary>
    public virtual void Write(IWriter writer)
    {
        if (ShowBrowser.HasValue)
            writer.WriteBoolean("browser", ShowBrowser.Value);
        if (ShowConsole.HasValue)
            writer.WriteBoolean("console", ShowConsole.Value);
        if (AutoOpenExternEditors.HasValue)
            writer.WriteBoolean("autoOpenExtEditors", AutoOpenExternEditors.Value);
        if (HasEditorOptions)
            writer.Write("editorOptions", EditorOptions);
        if (HasEditorTheme)
            writer.Write("editorTheme", EditorTheme);
        if (HasEditorLayout)
            writer.Write("editorLayout", EditorLayout);
        if (BrowserFilters.Any())
            writer.WriteArray("browserFilters", BrowserFilters);
    }
}
