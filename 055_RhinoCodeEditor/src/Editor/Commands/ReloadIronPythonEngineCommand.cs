/*
 * Reloads the runtime of the latest IronPython 2 language so that imported modules are loaded
 * again. Success is logged and shown to the user as an info message. Any exception is logged with
 * its details and reported as a short localized error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Reloads ironpython 2 engine
/// </summary>
[CommandId("editor.reloadIronPythonEngine", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class ReloadIronPythonEngineCommand : WithLanguageRuntimeCommand
{
	public override StateScope StateScope   { get; protected set; } = StateScope.CurrentStateChange | StateScope.LanguagesReadyChanged;

	public ReloadIronPythonEngineCommand()
	{
		Title       = LocalizeString("Reload Python 2 (IronPython) Engine", 370);
		Description = LocalizeString("Reloads IronPython 2 engine. This attempts to reload all imported python modules. Use this when creating and testing a python module.", 371);
	}

	public override Task ExecuteWith(RCE rce)
	{
		ILanguage language = RhinoCode.Languages.QueryLatest(LanguageSpec.IronPython2);
		// When `QueryLatest` finds no IronPython 2 language, the command does nothing and reports
		// nothing.
		if(language is not null)
		{
			try
			{
				language.Runtime.Reload();
				RhinoCode.Logger.Info($"Successfully reloaded {language} engine");
				rce.ShowInfo(LocalizeString("Successfully Reloaded Python 2", 372));
			}
			catch(Exception e)
			{
				RhinoCode.Logger.Error($"Error reloading {language} engine | {e}");
				rce.NotifyError(LocalizeString("Error Reloading Python 2", 373));
			}
		}

		return Task.CompletedTask;
	}

	public override void UpdateState(RCE rce)
	{
		// The base runtime check is narrowed with `&=`, so the command stays enabled only if at
		// least one registered language passes the IronPython 2 spec.
		base.UpdateState(rce);

		// Override enabled state
		Enabled &= RhinoCode.Languages.WherePasses(LanguageSpec.IronPython2).Any();
	}
}
