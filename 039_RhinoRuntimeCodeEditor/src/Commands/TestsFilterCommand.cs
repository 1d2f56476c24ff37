/*
 * Builds and shows a drop-down menu for filtering the tests list by result kind. A subclass
 * supplies the menu type and how entries are created and shown. Switch calls these hooks in order:
 * create the menu, add the reset entry, add one entry each for Failed, Passed and UnTested, add
 * any extra entries, then show it. The toggle's mode mirrors whether a filter is active.
 */
using System;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class TestsFilterCommand<TEditor, TMenu> : EditorToggleCommand<TEditor> where TEditor : IMainEditor
	{
		protected abstract TMenu CreateMenu();

		protected abstract void AppendFilterResetButton(TMenu menu, bool enabled, bool toggled, Action onClick);

		protected abstract void AppendFilterButton(TMenu menu, bool enabled, bool toggled, TestsFilterKind filter, Action onClick);

		protected abstract void AppendSeparator(TMenu menu);

		protected abstract void ShowMenu(TMenu menu);

		/// <summary>
		/// The mode starts off until the model reports filtering.
		/// </summary>
		protected TestsFilterCommand() : base(false)
		{
		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, m_editor.Tests, nameof(ILibraryAspect.HasLibrary));
			Bind(OnModelChanged, m_editor.Tests.FiltersAspect, nameof(ILibraryFiltersAspect.IsFiltering));
		}

		/// <summary>
		/// The requested mode is ignored, because each switch opens the menu and the clicked entry
		/// changes the filter.
		/// </summary>
		public override System.Threading.Tasks.Task Switch(bool _, System.Threading.CancellationToken token)
		{
			var menu      = CreateMenu();
			var isFiltering = m_editor.Tests.FiltersAspect.IsFiltering;

			// The reset entry is enabled and toggled only while something is being filtered.
			AppendFilterResetButton(menu, isFiltering, isFiltering, () =>
			{
				m_editor.Tests.FiltersAspect.Reset();
			});

			// Each kind entry is always enabled and is toggled when it matches the current Kind.
			AppendFilterButton(menu, true, m_editor.Tests.FiltersAspect.Kind == TestsFilterKind.Failed, TestsFilterKind.Failed, () =>
			{
				m_editor.Tests.FiltersAspect.Kind = TestsFilterKind.Failed;
			});
			AppendFilterButton(menu, true, m_editor.Tests.FiltersAspect.Kind == TestsFilterKind.Passed, TestsFilterKind.Passed, () =>
			{
				m_editor.Tests.FiltersAspect.Kind = TestsFilterKind.Passed;
			});
			AppendFilterButton(menu, true, m_editor.Tests.FiltersAspect.Kind == TestsFilterKind.UnTested, TestsFilterKind.UnTested, () =>
			{
				m_editor.Tests.FiltersAspect.Kind = TestsFilterKind.UnTested;
			});

			AppendAdditionalMenus(menu);
		
			ShowMenu(menu);
		
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void AppendAdditionalMenus(TMenu menu)
		{

		}

		protected virtual void OnModelChanged()
		{
			Mode = m_editor.Tests.FiltersAspect.IsFiltering;
			CanExecute = m_editor.Tests.HasLibrary;
		}
	}
}
