/*
 * Toggles whether sequence items appear in the variables list. The toggle is usable when variables
 * can be inspected and the list has items.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesToggleShowSequenceItemsCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
	{
		/// <summary>
		/// Unlike the other variable toggles, this one starts in the on state until the model
		/// reports the setting.
		/// </summary>
		protected VariablesToggleShowSequenceItemsCommand() : base(true)
		{
		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.ShowSequenceItems));
			Bind(OnModelChanged, editor.Variables, nameof(IDebugAspect<IScopeItem>.CanInspect));
			Bind(OnModelChanged, editor.Variables, nameof(IListAspect<IScopeItem>.HasItems));
		}

		public override System.Threading.Tasks.Task Switch(bool mode, System.Threading.CancellationToken _)
		{
			try
			{
				// Mode is not set here, because it follows ShowSequenceItems once the aspect
				// reports the change.
				m_editor.Variables.ShowSequenceItems = mode;
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error toggling show sequence items | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}

			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			Mode = m_editor.Variables.ShowSequenceItems;
			// Mode follows the setting even while the toggle is disabled.
			CanExecute = m_editor.Variables.CanInspect && m_editor.Variables.HasItems;
		}
	}
}
