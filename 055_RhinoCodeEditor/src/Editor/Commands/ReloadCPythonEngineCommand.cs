/*
 * Reloads the runtime of the latest Python 3 language so that imported modules are loaded again.
 * Success is logged and shown to the user as an info message. Any exception is logged with its
 * details and reported as a short localized error.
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
/// Reloads cpython (python 3) engine
/// </summary>
[CommandId("editor.reloadCPythonEngine", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class ReloadCPythonEngineCommand : WithLanguageRuntimeCommand
{
	public override StateScope StateScope   { get; protected set; } = StateScope.CurrentStateChange | StateScope.LanguagesReadyChanged;

	public ReloadCPythonEngineCommand()
	{
		Title       = LocalizeString("Reload Python 3 (CPython) Engine", 146);
		Description = LocalizeString("Reloads Python 3 engine. This attempts to reload all imported python modules. Use this when creating and testing a python module.", 228);
	}

	public override Task ExecuteWith(RCE rce)
	{
		ILanguage language = RhinoCode.Languages.QueryLatest(LanguageSpec.Python3);
		// When `QueryLatest` finds no Python 3 language, the command does nothing and reports
		// nothing.
		if(language is not null)
		{
			try
			{
				language.Runtime.Reload();
				RhinoCode.Logger.Info($"Successfully reloaded {language} engine");
				rce.ShowInfo(LocalizeString("Successfully Reloaded Python 3", 229));
			}
			catch(Exception e)
			{
				RhinoCode.Logger.Error($"Error reloading {language} engine | {e}");
				rce.NotifyError(LocalizeString("Error Reloading Python 3", 369));
			}
		}

		return Task.CompletedTask;
	}

	public override void UpdateState(RCE rce)
	{
		// The base runtime check is narrowed with `&=`, so the command stays enabled only if at
		// least one registered language passes the Python 3 spec.
		base.UpdateState(rce);

		// Override enabled state
		Enabled &= RhinoCode.Languages.WherePasses(LanguageSpec.Python3).Any();
	}
}
