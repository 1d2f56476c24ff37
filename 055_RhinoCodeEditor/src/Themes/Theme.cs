/*
 * Defines what every editor theme must supply: abstract colors, icon lookup and icon-id
 * resolution, next to static layout metrics shared by all themes, some of which vary by target OS.
 * Icon lookups come in two families, one resolving at a named IconSize and one rendering at an
 * explicit size. Light or dark appearance is not held per theme but read through ThemeRegistry
 * from the host's dark-mode state. A theme's identity is its Id alone, which drives equality and
 * hashing. A theme announces its own updates through the Changed event, which the registry listens
 * to.
 */
using System;
using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Color = Eto.Drawing.Color;

namespace RhinoCodeEditor.Themes;

public abstract class Theme
{
  /// <summary>
  /// Layout metrics are static and identical for every theme, so they can be read without an active
  /// theme.
  /// </summary>
  public static int LayoutPadding { get; } = 5;
  public static int LayoutSpacing { get; } = 5;
  public static int HeaderHeight { get; } = 30;
  public static int TrayHeight { get; } = 24;
  public static int ItemHeight { get; } = 24;
  public static int ItemGroupHeight { get; } = 20;
  public static int DashboardHeight { get; } = 38;
  public static int DashboardCompactHeight { get; } = 30;
  public static int MinBrowserWidth { get; } = 250;
  public static int MinCodeEditorWidth { get; } = 200;
  public static int MinCodeEditorHeight { get; } = 50;
  public static int MinConsoleHeight { get; } = 200;
  public static int MinBrowserPanelWidth { get; } = 200;
  public static Padding ConsoleTrayPadding { get; } = new(5);

  /// <summary>
  /// Mac gets a thinner splitter grab bar, 2 versus 4 on every other OS.
  /// </summary>
  public static int SplitterGrabBarWidth => RhinoCode.TargetOS switch
  {
    TargetOS.Mac => 2,
    _ => 4
  };

  /// <summary>
  /// Mac gets a taller minimum window, 400 versus 350 high; the width of 450 is the same on every
  /// OS.
  /// </summary>
  public static Size WindowMinimumSize => RhinoCode.TargetOS switch
  {
    TargetOS.Mac => new Size(450, 400),
    _ => new Size(450, 350)
  };

  /// <summary>
  /// Id is the theme's identity for Equals, GetHashCode and every ThemeRegistry lookup; Title plays
  /// no part in comparisons.
  /// </summary>
  public string Id { get; }
  public string Title { get; }

  /// <summary>
  /// Colors are abstract with no fallback, so a concrete theme must provide every one of them.
  /// </summary>
  public abstract Color FieldColor { get; }
  public abstract Color TrayColor { get; }
  public abstract Color BorderColor { get; }

  public abstract Color PromptFieldColor { get; }
  public abstract Color PromptInputColor { get; }
  public abstract Color PromptInputGroupTextColor { get; }
  public abstract Color PromptInputGroupColor { get; }

  public abstract Color EntryFieldColor { get; }
  public abstract Color ActiveEntryFieldColor { get; }

  public abstract Color TabColor { get; }
  public abstract Color ActiveTabColor { get; }

  public abstract Color TextColor { get; }
  public abstract Color ActiveTextColor { get; }
  public abstract Color AccentTextColor { get; }
  public abstract Color AccentActiveTextColor { get; }
  public abstract Color TrayTextColor { get; }

  public abstract Color MessageTextColor { get; }
  public abstract Color MessageOkColor { get; }
  public abstract Color MessageErrorColor { get; }
  public abstract Color MessageWarningColor { get; }
  public abstract Color MessageInfoColor { get; }
  public abstract Color MessageBusyColor { get; }
  public abstract Color MessageRestoreColor { get; }
  public abstract Color MessageRunColor { get; }
  public abstract Color MessageDebugColor { get; }
  public abstract Color MessageProfileColor { get; }

  public abstract Color LogoDark { get; }
  public abstract Color LogoMedium { get; }
  public abstract Color LogoLight { get; }
  public abstract Color LogoAccent { get; }

  public abstract Color TerminalBackgroundColor { get; }
  public abstract Color TerminalErrorColor { get; }

  public abstract Color EditorErrorMessage { get; }
  public abstract Color EditorErrorMarker { get; }
  public abstract Color EditorErrorLine { get; }

  public abstract Color PreviewTabColor { get; }
  public abstract Color PreviewTabBorderColor { get; }
  public abstract Color PreviewTabEditorBackgroundColor { get; }
  
  /// <summary>
  /// These read the host-wide appearance through ThemeRegistry, so every theme instance reports the
  /// same value at a given moment, whichever theme it is.
  /// </summary>
  public Appearance Appearance => ThemeRegistry.Appearance;
  public bool IsLight => ThemeRegistry.IsLight;
  public bool IsDark => ThemeRegistry.IsDark;

  /// <summary>
  /// Try pattern: callers should check the return value before using icon. Without a render size,
  /// the id and severity overloads default to IconSize.Default, while the Uri, language, code,
  /// library, project and editor-library overloads default to IconSize.Compact.
  /// </summary>
  public abstract bool TryGetIcon(string id, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(Uri uri, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);

  public abstract bool TryGetIcon(LanguageSpec langSpec, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);

  public abstract bool TryGetIcon(ICode code, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);

  public abstract bool TryGetIcon(ILibrary library, ILibraryPath path, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);

  public abstract bool TryGetIcon(IProject project, ProjectPath path, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);

  public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryPath path, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);

  public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryEntry entry, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);

  public abstract bool TryGetIcon(DiagnosticSeverity severity, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  /// <summary>
  /// These overloads take an explicit renderSize and all default iconSize to IconSize.Default;
  /// ICode has no render-size overload.
  /// </summary>
  public abstract bool TryGetIcon(string id, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(Uri uri, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(LanguageSpec langSpec, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(ILibrary library, ILibraryPath path, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(IProject project, ProjectPath path, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryPath path, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryEntry entry, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  public abstract bool TryGetIcon(DiagnosticSeverity severity, Size renderSize, out Icon icon,
    IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

  /// <summary>
  /// Raised by OnThemeChanged with the changing theme; ThemeRegistry subscribes when the theme is
  /// first added.
  /// </summary>
  public event ThemeChanged Changed;

  /// <summary>
  /// Id and Title are fixed for the theme's lifetime. A registered theme needs a non-null Id, since
  /// GetHashCode calls Id.GetHashCode.
  /// </summary>
  public Theme(string id, string title)
  {
    Id = id;
    Title = title;
  }

  /// <summary>
  /// Resolves a named IconSize to a concrete Size for this theme.
  /// </summary>
  public abstract Size GetIconSize(IconSize iconSize);
  
  /// <summary>
  /// The GetIconId overloads mirror the keys accepted by TryGetIcon, returning an icon id string
  /// instead of an icon.
  /// </summary>
  public abstract string GetIconId(Uri uri);

  public abstract string GetIconId(LanguageSpec langSpec);

  public abstract string GetIconId(ICode code);

  public abstract string GetIconId(ILibrary library, ILibraryPath path);

  public abstract string GetIconId(IProject project, ProjectPath path);

  public abstract string GetIconId(EditorLibrary library, EditorLibraryPath path);

  public abstract string GetIconId(EditorLibrary library, EditorLibraryEntry entry);

  public abstract string GetIconId(DiagnosticSeverity severity);
  
  /// <summary>
  /// Protected, so only the theme itself raises Changed; an override should call the base to keep
  /// ThemeRegistry informed.
  /// </summary>
  protected virtual void OnThemeChanged() => Changed?.Invoke(this);

  #region Equality

  /// <summary>
  /// Two themes are equal when their Ids match, even if they are different subclasses. This is what
  /// makes ThemeRegistry's HashSet treat a second theme with an existing Id as a duplicate. A null
  /// other is never equal.
  /// </summary>
  public bool Equals(Theme other)
  {
    if (other is null)
    {
      return false;
    }

    return Id == other.Id;
  }

  /// <summary>
  /// Any object that is not a Theme becomes null through the as cast and so compares unequal.
  /// </summary>
  public override bool Equals(object obj)
  {
    return Equals(obj as Theme);
  }

  /// <summary>
  /// Hashing only Id keeps this consistent with Equals, so equal themes always share a hash code.
  /// </summary>
  public override int GetHashCode()
  {
    return Id.GetHashCode();
  }

  #endregion
}
