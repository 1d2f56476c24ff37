/*
 * Runs each selected test one after another. The command is enabled only when testing is idle and
 * something is selected.
 */
using System;
using System.Threading;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class TestsRunManySelectedCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
	{
		protected TestsRunManySelectedCommand()
		{

		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
			Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.HasSelected));
		}

		public override async System.Threading.Tasks.Task Execute(CancellationToken token)
		{
			try
			{
				if (m_editor.Tests.TryGetSelected(out var tests))
				{
					foreach (var test in tests)
					{
						// Each test is awaited before the next one starts, so in this loop they
						// never overlap.
						await test.Run(null);
						// Cancellation is checked only between tests, so the current test finishes
						// before the loop stops.
						if (token.IsCancellationRequested) return;
					}
				}
			}
			catch (Exception e)
			{
				// A throw from any test ends the loop, so the later tests are not run.
				RhinoCode.Logger.Error($"Error running many selected tests | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}
		}

		protected virtual void OnModelChanged()
		{
			CanExecute = TestingState.Idle == m_editor.Tests.Status && m_editor.Tests.HasSelected;
		}
	}

}
