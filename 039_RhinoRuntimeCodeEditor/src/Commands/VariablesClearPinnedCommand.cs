/*
 * Unpins all pinned variables and is enabled only while any are pinned. Failures are logged and
 * shown as an error message.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesClearPinnedCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
	{
		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.HasPinned));
		}

		public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
		{
			try
			{
				m_editor.Variables.UnpinAll();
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
			// Availability follows HasPinned alone, so the command stays enabled until that
			// property reports false.
			CanExecute = m_editor.Variables.HasPinned;
		}
	}
}
