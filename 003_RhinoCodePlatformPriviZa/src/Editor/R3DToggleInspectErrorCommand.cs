using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using UI = Rhino.UI;
using R3 = Rhino.Runtime.Code;

namespace RhinoCodePlatform.PriviZa.Editor
{
	/// <summary>
	/// Toggle capturing exceptions raised in script event handlers.
	/// </summary>
	[CommandIdentity("editor.toggleCaptureEventHandlerExceptions", CommandExposure.Public)]
	public class R3DToggleInspectErrorCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : RhinoCodeEditor.Aspects.IMainEditor
	{
		public R3DToggleInspectErrorCommand() : base(false)
		{
			Title = LOC.STR("Toggle Capture Event Handler Exceptions");
			Description = LOC.STR("Enable or disable capturing exceptions raised in script event handlers and showing them in editor, instead of passing them to Rhino");
		}

		/// <summary>
		/// Mode is read from the platform on bind, so the toggle reflects its state when attached.
		/// </summary>
		public override void Bind(TEditor editor)
		{
			base.Bind(editor: editor);
			OnModelChanged();
		}

		protected virtual void OnModelChanged()
		{
			// Without a PriviZaPlatform instance, the toggle shows off and cannot run.
			if (PriviZaPlatform.Instance is PriviZaPlatform platform)
			{
				Mode = platform.CatchScriptErrors;
				CanExecute = true;
			}
			else
			{
				Mode = false;
				CanExecute = false;
			}
		}

		/// <summary>
		/// The platform keeps the setting; the mode follows it.
		/// </summary>
		public override Task Switch(bool mode, CancellationToken token)
		{
			if (PriviZaPlatform.Instance is PriviZaPlatform platform)
				platform.CatchScriptErrors = mode;
			OnModelChanged();
			return Task.CompletedTask;
		}

		protected override string GetErrorMessage()
		{
			return LOC.STR("Error Toggling Capture Event Handler Exceptions");
		}
	}
}
