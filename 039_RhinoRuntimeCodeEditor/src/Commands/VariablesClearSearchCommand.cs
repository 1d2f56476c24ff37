/*
 * Clears the variables search term and is enabled only while the variables aspect reports a search
 * term. Errors are logged and pushed to the editor messages.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesClearSearchCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
	{
		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.HasSearchTerm));
		}

		public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
		{
			try
			{
				// Assigning an empty term clears the search, and availability then follows
				// HasSearchTerm as it is notified.
				m_editor.Variables.SearchTerm = string.Empty;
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
			// A term being present is the only condition checked.
			CanExecute = m_editor.Variables.HasSearchTerm;
		}
	}
}
