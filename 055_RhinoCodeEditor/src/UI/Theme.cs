/*
 * Defines the abstract base for editor themes: a theme is identified by the Id and name fixed in
 * its constructor, compares and hashes by Id alone, and raises a ZenMode property change only when
 * the flag actually flips. Everything visual, from colors and fonts to splash and icon lookups, is
 * left abstract, so each concrete theme must supply all of it and the base holds no defaults.
 */
using System;
using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Projects;
using Font = Eto.Drawing.Font;
using Icon = Eto.Drawing.Icon;
using Color = Eto.Drawing.Color;

namespace RhinoCodeEditor.UI
{
  public abstract class Theme : Rhino.Runtime.Code.Editor.UI.Theme
  {
    /// <summary>
    /// Backing field for ZenMode; writing it directly skips the change notification.
    /// </summary>
    protected bool m_zenMode;
    public override string Id { get; }
    public override string Name { get; }
    public override bool ZenMode 
    { 
      get => m_zenMode;
      set
      {
        // Assigning the current value does nothing, so listeners such as the theme registry are
        // not notified for no-op writes.
        if (m_zenMode != value)
        {
          m_zenMode = value;
          OnZenModeChanged();
        }
      }
    }
    /// <summary>
    /// Overrides that extend this must still call the base, or ZenMode changes stop reaching
    /// PropertyChanged subscribers.
    /// </summary>
    protected virtual void OnZenModeChanged()
    {
      OnPropertyChanged(nameof(ZenMode));
    }
    
    /// <summary>
    /// Id and Name have only getters, so these values cannot change after construction, which keeps
    /// the hash code stable.
    /// </summary>
    public Theme(string id, string title)
    {
      Id = id;
      Name = title;
    }

    public bool Equals(Theme other)
    {
      if (other is null)
      {
        return false;
      }

      // Only Id is compared, so two themes of different subclasses or names with the same Id are
      // equal.
      return Id == other.Id;
    }

    /// <summary>
    /// Any object that is not a Theme becomes null through the cast and compares unequal.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as Theme);

    /// <summary>
    /// Matches Equals by hashing the same Id, so themes can key dictionaries and sets consistently.
    /// </summary>
    public override int GetHashCode() => Id.GetHashCode();

    /// <summary>
    /// Each abstract member below must be implemented by every concrete theme; adding one here
    /// breaks each subclass until it overrides it.
    /// </summary>
    public abstract Color PaperColor { get; }
    public abstract Color InkColor { get; }
    public abstract Color FieldColor { get; }
    public abstract Color BorderColor { get; }
    public abstract Color TrayBrowserFieldColor { get; }
    public abstract Color TrayBrowserActiveTabColor { get; }
    public abstract Color TrayBrowserTabColor { get; }
    public abstract Color TrayConsoleFieldColor { get; }
    public abstract Color TrayConsoleActiveTabColor { get; }
    public abstract Color TrayConsoleTabColor { get; }
    public abstract Color TrayConsoleTermFieldColor { get; }
    public abstract Color TrayDropColor { get; }
    public abstract Color StatusTrayColor { get; }
    public abstract Color StatusTrayTabColor { get; }
    public abstract Color StatusPanelColor { get; }
    public abstract Color StatusPanelTextColor { get; }
    public abstract Color PromptFieldColor { get; }
    public abstract Color PromptHoverColor { get; }
    public abstract Color PromptInputColor { get; }
    public abstract Color PromptInputGroupTextColor { get; }
    public abstract Color PromptInputGroupColor { get; }
    /// <summary>
    /// Key cap, body and name colors each come in a normal and a pressed variant, followed by
    /// separate cap and body pairs for assign, clear and bad states.
    /// </summary>
    public abstract Color KeysCapColor { get; }
    public abstract Color KeysCapPressedColor { get; }
    public abstract Color KeysBodyColor { get; }
    public abstract Color KeysBodyPressedColor { get; }
    public abstract Color KeysNameColor { get; }
    public abstract Color KeysNamePressedColor { get; }
    public abstract Color KeysAssignCapColor { get; }
    public abstract Color KeysAssignBodyColor { get; }
    public abstract Color KeysClearCapColor { get; }
    public abstract Color KeysClearBodyColor { get; }
    public abstract Color KeysBadCapColor { get; }
    public abstract Color KeysBadBodyColor { get; }
    public abstract Color KeysNotchColor { get; }
    public abstract Color EntryFieldColor { get; }
    public abstract Color EntryFieldActiveColor { get; }
    public abstract Color EntryFieldBorderColor { get; }
    public abstract Color EntryFieldBorderActiveColor { get; }
    public abstract Color EntryFieldTipColor { get; }
    public abstract Color TabColor { get; }
    public abstract Color TabActiveColor { get; }
    public abstract Color TabActiveNoFocusColor { get; }
    public abstract Color TabOverflowColor { get; }
    public abstract Color TabHoverColor { get; }
    public abstract Color TabSlotColor { get; }
    public abstract Color TextColor { get; }
    public abstract Color TextActiveColor { get; }
    public abstract Color TextActiveColorFill { get; }
    public abstract Color TextAccentColor { get; }
    public abstract Color TextAccentActiveColor { get; }
    public abstract Color TextAccentActiveColorFill { get; }
    public abstract Color TrayTextColor { get; }
    public abstract Color TextMatchColor { get; }
    public abstract Color TextMatchAccentColor { get; }
    public abstract Color TextMatchFillColor { get; }
    public abstract Color TextMatchAccentFillColor { get; }
    /// <summary>
    /// Unlike the fixed colors, this picks a color from a Type argument; the None and plain
    /// variants below are separate properties.
    /// </summary>
    public abstract Color GetDebuggerVarValueColor(Type type);
    public abstract Color DebuggerVarValueNoneColor { get; }
    public abstract Color DebuggerVarValueColor { get; }
    public abstract Color DebuggerVarTypeColor { get; }
    public abstract Color PackageLocalTextColor { get; }
    public abstract Color PackageLocalColor { get; }
    public abstract Color PackageUpgradeTextColor { get; }
    public abstract Color PackageUpgradeColor { get; }
    public abstract Color LogoDark { get; }
    public abstract Color LogoMedium { get; }
    public abstract Color LogoLight { get; }
    public abstract Color LogoAccent { get; }
    public abstract Color TipCardFieldColor { get; }
    public abstract Color TipCardTextColor { get; }
    public abstract Color TipCardMoreColor { get; }
    public abstract Color TipCardBorderColor { get; }
    public abstract Color SplashFieldColor { get; }
    public abstract Color SplashBorderColor { get; }
    public abstract Color SplashProgressColor { get; }
    public abstract Color SplashTextColor { get; }
    public abstract Color PreviewColor { get; }
    public abstract Color PreviewEditorFillColor { get; }
    public abstract Color MessageTextColor { get; }
    /// <summary>
    /// Three overloads pick a message color by build, message or progress kind; C# resolves which
    /// one by the static type of the argument.
    /// </summary>
    public abstract Color GetMessageColor(BuildKind kind);
    public abstract Color GetMessageColor(MessageKind kind);
    public abstract Color GetMessageColor(ProgressMessageKind kind);
    /// <summary>
    /// Fonts come in primary, medium and small sizes, each with a mono counterpart, plus separate
    /// terminal and editor fonts.
    /// </summary>
    public abstract Font FontPrimary { get; }
    public abstract Font FontMedium { get; }
    public abstract Font FontSmall { get; }
    public abstract Font FontPrimaryMono { get; }
    public abstract Font FontMediumMono { get; }
    public abstract Font FontSmallMono { get; }
    public abstract Font FontTerminal { get; }
    public abstract Font FontEditor { get; }
    /// <summary>
    /// Lookups follow the Try pattern: a false result means no image is available for that input.
    /// </summary>
    public abstract bool TryGetSplash(out Icon image);
    /// <summary>
    /// Optional parameter defaults are bound at the call site from the declared type, so calls
    /// through Theme use Default here even if an override declares other defaults.
    /// </summary>
    public abstract bool TryGetStatIcon(PlatformIdentity platform, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetStatIcon(LanguageIdentity language, out Icon icon, IconStyle style = IconStyle.Default);
    /// <summary>
    /// Only the command overload takes an icon size in addition to a style.
    /// </summary>
    public abstract bool TryGetIcon(ICommand command, out Icon icon, IconStyle style = IconStyle.Default, IconSize size = IconSize.Default);
    public abstract bool TryGetIcon(ICode code, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(ProjectPath path, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(ProjectCode code, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(IPackageInfo package, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(EnvironsSpec spec, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(LanguageSpec spec, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(Uri uri, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(Icons knownIcon, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(DiagnosticSeverity severity, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(EditorLibraryKind path, EditorLibraryAttribute attribs, out Icon icon, IconStyle style = IconStyle.Default);
    public abstract bool TryGetIcon(MessageKind kind, out Icon icon, IconStyle style = IconStyle.Default);
  }
}
