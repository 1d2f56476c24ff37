using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	/// <summary>
	/// Toggles one fixed result kind: switching on sets it, switching off clears the kind entirely.
	/// </summary>
	public abstract class ToggleTestsResultFilterCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IMainEditor
	{
		protected readonly TestsFilterKind m_filter;

		protected ToggleTestsResultFilterCommand(TestsFilterKind filter) : base(false)
		{
			m_filter = filter;
		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, m_editor.Tests, nameof(ILibraryAspect.HasLibrary));
			Bind(OnModelChanged, m_editor.Tests.FiltersAspect, nameof(ILibraryFiltersAspect.IsFiltering));
		}

		public override System.Threading.Tasks.Task Switch(bool mode, System.Threading.CancellationToken _)
		{
			try
			{
				// Switching off clears whichever kind is current, even one this command did not
				// set.
				m_editor.Tests.FiltersAspect.Kind = mode ? m_filter : null;
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error toggling tests filters | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}

			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			// Mode follows any filtering, so this toggle can appear on while a different kind is
			// selected.
			Mode = m_editor.Tests.FiltersAspect.IsFiltering;
			CanExecute = m_editor.Tests.HasLibrary;
		}
	}
}
