using System;
using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.UI;
using Font = Eto.Drawing.Font;
using Icon = Eto.Drawing.Icon;
using Color = Eto.Drawing.Color;

namespace RhinoCodeEditor.Tests;

// The editor's theme as the platform registers it at start (part 003's Registrar.StartScriptEditing registers part
// 045's PriviZaTheme with ThemeRegistry.Service): a plain light theme, every colour a grey of its own (from its name),
// system fonts, and one small blank icon for every item.
sealed class TestTheme : RhinoCodeEditor.UI.Theme
{
  static readonly Font s_font = SystemFonts.Default();
  static readonly Font s_mono = Fonts.Monospace(SystemFonts.Default().Size);
  static readonly Icon s_icon = new Icon(1f, new Eto.Drawing.Bitmap(16, 16, PixelFormat.Format32bppRgba));

  static readonly Lazy<TestTheme> s_registered = new Lazy<TestTheme>(() =>
  {
    var theme = new TestTheme();
    RhinoCodeEditor.UI.ThemeRegistry.Service.RegisterTheme(theme, activate: true);
    return theme;
  });

  // Registered (and made current) once for the process, on the UI thread.
  public static TestTheme Registered => s_registered.Value;

  TestTheme() : base("tests.editor.theme", "Tests (Light)") { }

  public override Appearance Appearance => Appearance.Light;

  static Color Ink(string name) => Color.FromGrayscale(0.3f + System.Linq.Enumerable.Sum(name, c => (int)c) % 60 / 100f);

  public override Color PaperColor => Ink(nameof(PaperColor));
  public override Color InkColor => Ink(nameof(InkColor));
  public override Color FieldColor => Ink(nameof(FieldColor));
  public override Color BorderColor => Ink(nameof(BorderColor));
  public override Color TrayBrowserFieldColor => Ink(nameof(TrayBrowserFieldColor));
  public override Color TrayBrowserActiveTabColor => Ink(nameof(TrayBrowserActiveTabColor));
  public override Color TrayBrowserTabColor => Ink(nameof(TrayBrowserTabColor));
  public override Color TrayConsoleFieldColor => Ink(nameof(TrayConsoleFieldColor));
  public override Color TrayConsoleActiveTabColor => Ink(nameof(TrayConsoleActiveTabColor));
  public override Color TrayConsoleTabColor => Ink(nameof(TrayConsoleTabColor));
  public override Color TrayConsoleTermFieldColor => Ink(nameof(TrayConsoleTermFieldColor));
  public override Color TrayDropColor => Ink(nameof(TrayDropColor));
  public override Color StatusTrayColor => Ink(nameof(StatusTrayColor));
  public override Color StatusTrayTabColor => Ink(nameof(StatusTrayTabColor));
  public override Color StatusPanelColor => Ink(nameof(StatusPanelColor));
  public override Color StatusPanelTextColor => Ink(nameof(StatusPanelTextColor));
  public override Color PromptFieldColor => Ink(nameof(PromptFieldColor));
  public override Color PromptHoverColor => Ink(nameof(PromptHoverColor));
  public override Color PromptInputColor => Ink(nameof(PromptInputColor));
  public override Color PromptInputGroupTextColor => Ink(nameof(PromptInputGroupTextColor));
  public override Color PromptInputGroupColor => Ink(nameof(PromptInputGroupColor));
  public override Color KeysCapColor => Ink(nameof(KeysCapColor));
  public override Color KeysCapPressedColor => Ink(nameof(KeysCapPressedColor));
  public override Color KeysBodyColor => Ink(nameof(KeysBodyColor));
  public override Color KeysBodyPressedColor => Ink(nameof(KeysBodyPressedColor));
  public override Color KeysNameColor => Ink(nameof(KeysNameColor));
  public override Color KeysNamePressedColor => Ink(nameof(KeysNamePressedColor));
  public override Color KeysAssignCapColor => Ink(nameof(KeysAssignCapColor));
  public override Color KeysAssignBodyColor => Ink(nameof(KeysAssignBodyColor));
  public override Color KeysClearCapColor => Ink(nameof(KeysClearCapColor));
  public override Color KeysClearBodyColor => Ink(nameof(KeysClearBodyColor));
  public override Color KeysBadCapColor => Ink(nameof(KeysBadCapColor));
  public override Color KeysBadBodyColor => Ink(nameof(KeysBadBodyColor));
  public override Color KeysNotchColor => Ink(nameof(KeysNotchColor));
  public override Color EntryFieldColor => Ink(nameof(EntryFieldColor));
  public override Color EntryFieldActiveColor => Ink(nameof(EntryFieldActiveColor));
  public override Color EntryFieldBorderColor => Ink(nameof(EntryFieldBorderColor));
  public override Color EntryFieldBorderActiveColor => Ink(nameof(EntryFieldBorderActiveColor));
  public override Color EntryFieldTipColor => Ink(nameof(EntryFieldTipColor));
  public override Color TabColor => Ink(nameof(TabColor));
  public override Color TabActiveColor => Ink(nameof(TabActiveColor));
  public override Color TabActiveNoFocusColor => Ink(nameof(TabActiveNoFocusColor));
  public override Color TabOverflowColor => Ink(nameof(TabOverflowColor));
  public override Color TabHoverColor => Ink(nameof(TabHoverColor));
  public override Color TabSlotColor => Ink(nameof(TabSlotColor));
  public override Color TextColor => Ink(nameof(TextColor));
  public override Color TextActiveColor => Ink(nameof(TextActiveColor));
  public override Color TextActiveColorFill => Ink(nameof(TextActiveColorFill));
  public override Color TextAccentColor => Ink(nameof(TextAccentColor));
  public override Color TextAccentActiveColor => Ink(nameof(TextAccentActiveColor));
  public override Color TextAccentActiveColorFill => Ink(nameof(TextAccentActiveColorFill));
  public override Color TrayTextColor => Ink(nameof(TrayTextColor));
  public override Color TextMatchColor => Ink(nameof(TextMatchColor));
  public override Color TextMatchAccentColor => Ink(nameof(TextMatchAccentColor));
  public override Color TextMatchFillColor => Ink(nameof(TextMatchFillColor));
  public override Color TextMatchAccentFillColor => Ink(nameof(TextMatchAccentFillColor));
  public override Color GetDebuggerVarValueColor(Type type) => InkColor;
  public override Color DebuggerVarValueNoneColor => Ink(nameof(DebuggerVarValueNoneColor));
  public override Color DebuggerVarValueColor => Ink(nameof(DebuggerVarValueColor));
  public override Color DebuggerVarTypeColor => Ink(nameof(DebuggerVarTypeColor));
  public override Color PackageLocalTextColor => Ink(nameof(PackageLocalTextColor));
  public override Color PackageLocalColor => Ink(nameof(PackageLocalColor));
  public override Color PackageUpgradeTextColor => Ink(nameof(PackageUpgradeTextColor));
  public override Color PackageUpgradeColor => Ink(nameof(PackageUpgradeColor));
  public override Color LogoDark => Ink(nameof(LogoDark));
  public override Color LogoMedium => Ink(nameof(LogoMedium));
  public override Color LogoLight => Ink(nameof(LogoLight));
  public override Color LogoAccent => Ink(nameof(LogoAccent));
  public override Color TipCardFieldColor => Ink(nameof(TipCardFieldColor));
  public override Color TipCardTextColor => Ink(nameof(TipCardTextColor));
  public override Color TipCardMoreColor => Ink(nameof(TipCardMoreColor));
  public override Color TipCardBorderColor => Ink(nameof(TipCardBorderColor));
  public override Color SplashFieldColor => Ink(nameof(SplashFieldColor));
  public override Color SplashBorderColor => Ink(nameof(SplashBorderColor));
  public override Color SplashProgressColor => Ink(nameof(SplashProgressColor));
  public override Color SplashTextColor => Ink(nameof(SplashTextColor));
  public override Color PreviewColor => Ink(nameof(PreviewColor));
  public override Color PreviewEditorFillColor => Ink(nameof(PreviewEditorFillColor));
  public override Color MessageTextColor => Ink(nameof(MessageTextColor));
  public override Color GetMessageColor(BuildKind kind) => InkColor;
  public override Color GetMessageColor(MessageKind kind) => InkColor;
  public override Color GetMessageColor(ProgressMessageKind kind) => InkColor;
  public override Font FontPrimary => s_font;
  public override Font FontMedium => s_font;
  public override Font FontSmall => s_font;
  public override Font FontPrimaryMono => s_mono;
  public override Font FontMediumMono => s_mono;
  public override Font FontSmallMono => s_mono;
  public override Font FontTerminal => s_mono;
  public override Font FontEditor => s_mono;
  public override bool TryGetSplash(out Icon image)
  {
    image = s_icon;
    return true;
  }
  public override bool TryGetStatIcon(PlatformIdentity platform, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetStatIcon(LanguageIdentity language, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(ICommand command, out Icon icon, IconStyle style = IconStyle.Default, IconSize size = IconSize.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(ICode code, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(ProjectPath path, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(ProjectCode code, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(IPackageInfo package, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(EnvironsSpec spec, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(LanguageSpec spec, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(Uri uri, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(Icons knownIcon, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(DiagnosticSeverity severity, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(EditorLibraryKind path, EditorLibraryAttribute attribs, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
  public override bool TryGetIcon(MessageKind kind, out Icon icon, IconStyle style = IconStyle.Default)
  {
    icon = s_icon;
    return true;
  }
}
