/*
 * Toggles full type names in the variables list. It is a dependent toggle that is usable only when
 * types are shown at all, variables can be inspected and the list has items.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesToggleShowFullTypesCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
	{
		protected VariablesToggleShowFullTypesCommand() : base(false)
		{
		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.ShowTypes));
			// ShowTypes is also bound because turning types off must disable this toggle.
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.ShowFullTypes));
			Bind(OnModelChanged, editor.Variables, nameof(IDebugAspect<IScopeItem>.CanInspect));
			Bind(OnModelChanged, editor.Variables, nameof(IListAspect<IScopeItem>.HasItems));
		}

		public override System.Threading.Tasks.Task Switch(bool mode, System.Threading.CancellationToken _)
		{
			try
			{
				m_editor.Variables.ShowFullTypes = mode;
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error toggling show slot full type | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}

			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			Mode = m_editor.Variables.ShowFullTypes;
			// For example, with ShowTypes false the toggle is disabled, even though ShowFullTypes
			// keeps its value and Mode still reflects it.
			CanExecute = m_editor.Variables.ShowTypes && m_editor.Variables.CanInspect && m_editor.Variables.HasItems;
		}
	}
}
