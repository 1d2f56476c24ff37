using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	/// <summary>
	/// Toggles one fixed result kind: switching on sets it, switching off clears it when it is the current kind.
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
				// Switching off clears the current kind only when it is the one this command sets.
				if (mode)
					m_editor.Tests.FiltersAspect.Kind = m_filter;
				else if (object.Equals(m_editor.Tests.FiltersAspect.Kind, m_filter))
					m_editor.Tests.FiltersAspect.Kind = null;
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
			// Mode is on only while filtering by the kind this command sets.
			Mode = m_editor.Tests.FiltersAspect.IsFiltering && object.Equals(m_editor.Tests.FiltersAspect.Kind, m_filter);
			CanExecute = m_editor.Tests.HasLibrary;
		}
	}
}
