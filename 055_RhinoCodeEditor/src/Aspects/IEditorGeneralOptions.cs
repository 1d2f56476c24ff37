/*
 * Combines the options group and general options aspects with three-way toggle aspects for console
 * icons, tip dots and zen mode, tab styles for the browser and console, and plain bool tip-dot and
 * zen-mode flags.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorGeneralOptions
    : IOptionsGroupAspect, IGeneralOptionsAspect
  {
    string SharedOptionsHeader { get; }
    IToggle3WayAspect ConsoleIconsAspect { get; }
    IToggle3WayAspect ShowTipDotsAspect { get; }
    IToggle3WayAspect ZenModeAspect { get; }
    TabStyle TabStyleBrowser { get; }
    TabStyle TabStyleConsole { get; }
    bool ShowTipDots { get; }
    bool ZenMode { get; }
    /// <summary>
    /// ApplyTheme receives the editor UI theme; PushFontChanges takes nothing, so whatever font
    /// state it pushes is held by the implementation.
    /// </summary>
    void ApplyTheme(UI.Theme theme);
    void PushFontChanges();
  }
}
