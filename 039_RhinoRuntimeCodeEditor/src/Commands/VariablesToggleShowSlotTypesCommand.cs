/*
 * Toggles whether slot types are shown in the variables list, as a sub-option of showing types.
 * The toggle is usable only when ShowTypes is on, variables can be inspected and the list has
 * items.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesToggleShowSlotTypesCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
	{
		protected VariablesToggleShowSlotTypesCommand() : base(false)
		{
		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.ShowTypes));
			// Binding ShowTypes as well lets this toggle disable as soon as types are hidden.
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.ShowSlotTypes));
			Bind(OnModelChanged, editor.Variables, nameof(IDebugAspect<IScopeItem>.CanInspect));
			Bind(OnModelChanged, editor.Variables, nameof(IListAspect<IScopeItem>.HasItems));
		}

		public override System.Threading.Tasks.Task Switch(bool mode, System.Threading.CancellationToken _)
		{
			try
			{
				m_editor.Variables.ShowSlotTypes = mode;
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error toggling show slot value type | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}

			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			Mode = m_editor.Variables.ShowSlotTypes;
			// For example, ShowTypes true, CanInspect true and HasItems false give a disabled
			// toggle.
			CanExecute = m_editor.Variables.ShowTypes && m_editor.Variables.CanInspect && m_editor.Variables.HasItems;
		}
	}
}
