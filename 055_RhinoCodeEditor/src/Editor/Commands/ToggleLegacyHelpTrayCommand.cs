/*
 * Switches the browser to the Help tray, makes it visible, toggles whether legacy Rhino and
 * Grasshopper library entries are listed, then focuses the help search box. The highlight mirrors
 * `HasLegacyLibraries`, both after each toggle and on each state update.
 */
using System;
using System.Threading.Tasks;

using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Toggles showing legacy libraries in help view
/// </summary>
[CommandId("editor.toggleLegacyHelpTray", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class ToggleLegacyHelpTrayCommand : WithInitCommand
{
	public ToggleLegacyHelpTrayCommand()
	{
		// The title names the previous major version: a running major version of N shows N - 1.
		Title       = string.Format(LocalizeString("Toggle Rhino {0} Libraries in Help", 24), RhinoApp.Version.Major - 1);
		Description = LocalizeString("Show older versions of Rhino and Grasshopper libraries in help panel", 593);
	}

	public override async Task ExecuteWith(RCE rce)
	{
		// The Help tray is selected and shown before toggling, so the changed list is visible when
		// the search box takes focus.
		rce.GetModel().CurrentBrowser = Aspects.BrowserTray.Help;
		rce.GetModel().ShowBrowser    = true;

		// Toggles showing legacy library items
		await rce.Browser.Help.ToggleLegacyLibraries();

		rce.Browser.Help.FocusSearchBox();

		Highlighted = rce.Browser.Help.HasLegacyLibraries;
	}

	public override void UpdateState(RCE rce)
	{
		base.UpdateState(rce);

		Highlighted = rce.Browser.Help.HasLegacyLibraries;
	}
}
