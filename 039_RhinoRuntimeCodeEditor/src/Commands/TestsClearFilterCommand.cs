/*
 * Removes the result-kind filter from the tests list. It is enabled only while a library is loaded
 * and a result filter is set.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class TestsClearFilterCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
	{
		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			// Both properties feed the same check, so a change to either one re-evaluates
			// availability.
			Bind(OnModelChanged, m_editor.Tests, nameof(ILibraryAspect.HasLibrary));
			Bind(OnModelChanged, m_editor.Tests.FiltersAspect, nameof(ITestsFiltersAspect.HasResultFilter));
		}

		public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken _)
		{
			try
			{
				// Only Kind is cleared here, while the filter menu's reset entry calls Reset
				// instead.
				m_editor.Tests.FiltersAspect.Kind = null;
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error clearing tests filter | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			CanExecute = m_editor.Tests.HasLibrary && m_editor.Tests.FiltersAspect.HasResultFilter;
		}
	}
}
