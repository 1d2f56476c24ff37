/*
 * Toggles the mini editor's compact-browser option, which moves the browser selector tabs into the
 * status tray. The base command reads the option's three-way aspect and current mode through the
 * overrides. This class also subscribes to CompactBrowser changes, so the command refreshes when
 * the option changes elsewhere.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Mini;

[CommandIdentity("editor.toggleCompactBrowser", CommandExposure.Public)]
public class ToggleCompactBrowserCommand<TEditor> : ToggleGeneralOptionCommand<TEditor> where TEditor : IMiniEditor
{
    public ToggleCompactBrowserCommand() : base(true)
    {
        Title = Localization.LocalizeString("Toggle Compact Browser", 425);
        Description = Localization.LocalizeString("Toggle moving the browser selector tabs to status tray area", 426);
    }

    public override void Bind(TEditor editor)
    {
        base.Bind(editor);
        // Reruns OnModelChanged whenever the general options signal a change to CompactBrowser.
        Bind(OnModelChanged, m_editor.Options.GeneralOptionsAspect, nameof(IMiniGeneralOptions.CompactBrowser));
    }

    /// <summary>
    /// The three-way aspect that the base toggle acts on.
    /// </summary>
    protected override IToggle3WayAspect GetOption() => m_editor.Options.GeneralOptionsAspect.CompactBrowserAspect;

    /// <summary>
    /// The current mode, read directly from the general options.
    /// </summary>
    protected override bool GetMode() => m_editor.Options.GeneralOptionsAspect.CompactBrowser;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Compact Browser", 886);
}
