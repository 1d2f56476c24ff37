/*
 * Toggles the general option that shows variables while debugging. The toggle is usable only when
 * codes exist and none is running.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class ToggleShowVariablesOnDebugCommand<TEditor> : ToggleGeneralOptionCommand<TEditor> where TEditor : IEditor
	{
		protected ToggleShowVariablesOnDebugCommand() : base(false)
		{

		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
			Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
			// A change to the option value also triggers OnModelChanged.
			Bind(OnModelChanged, editor.Options.GeneralOptionsAspect, nameof(IGeneralOptionsAspect.ShowVariablesOnDebug));
		}

		protected override IToggle3WayAspect GetOption()
		{
			return m_editor.Options.GeneralOptionsAspect.ShowVariablesOnDebugAspect;
		}

		protected override bool GetMode()
		{
			return m_editor.Options.GeneralOptionsAspect.ShowVariablesOnDebug;
		}

		protected override void OnModelChanged()
		{
			// The base handler runs first, and then availability is narrowed to having codes that
			// are not running.
			base.OnModelChanged();
			CanExecute = m_editor.Codes.HasCodes && !m_editor.Codes.IsRunning;
		}
	}
}
