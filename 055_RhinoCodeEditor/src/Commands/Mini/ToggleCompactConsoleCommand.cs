/*
 * Toggles the mini editor's compact-console option, which moves the console selector tabs into the
 * status tray. The base command reads the option's three-way aspect and current mode through the
 * overrides. This class also subscribes to CompactConsole changes, so the command refreshes when
 * the option changes elsewhere.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Mini;

[CommandIdentity("editor.toggleCompactConsole", CommandExposure.Public)]
public class ToggleCompactConsoleCommand<TEditor> : ToggleGeneralOptionCommand<TEditor> where TEditor : IMiniEditor
{
    public ToggleCompactConsoleCommand() : base(true)
    {
        Title = Localization.LocalizeString("Toggle Compact Console", 428);
        Description = Localization.LocalizeString("Toggle moving the console selector tabs to status tray area", 429);
    }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        // Reruns OnModelChanged whenever the general options signal a change to CompactConsole.
        Bind(OnModelChanged, m_editor.Options.GeneralOptionsAspect, nameof(IMiniGeneralOptions.CompactConsole));
    }

    /// <summary>
    /// The three-way aspect that the base toggle acts on.
    /// </summary>
    protected override IToggle3WayAspect GetOption() => m_editor.Options.GeneralOptionsAspect.CompactConsoleAspect;

    /// <summary>
    /// The current mode, read directly from the general options.
    /// </summary>
    protected override bool GetMode() => m_editor.Options.GeneralOptionsAspect.CompactConsole;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Compact Console", 887);
}
