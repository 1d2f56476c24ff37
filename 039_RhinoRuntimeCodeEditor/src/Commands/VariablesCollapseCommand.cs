/*
 * Asks the variables view to reduce its items. This is available only when variables can be
 * inspected and the list has items.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesCollapseCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
	{
		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IDebugAspect<IScopeItem>.CanInspect));
			Bind(OnModelChanged, editor.Variables, nameof(IListAspect<IScopeItem>.HasItems));
		}

		public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken _)
		{
			try
			{
				// The result of TryReduce is ignored, so a reduction that does nothing raises no
				// message.
				m_editor.Variables.TryReduce();
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error collapsing variables | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}

			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			// Both conditions must hold, so an empty list, or a state where inspection is not
			// possible, disables the command.
			CanExecute = m_editor.Variables.CanInspect && m_editor.Variables.HasItems;
		}
	}
}
