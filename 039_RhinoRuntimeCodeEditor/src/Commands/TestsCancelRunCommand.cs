/*
 * Cancels a running test session and is enabled only while the tests aspect reports Running. If
 * cancelling throws, the error is logged and an error message is pushed.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class TestsCancelRunCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
	{
		protected TestsCancelRunCommand()
		{

		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			// A status change re-evaluates whether cancelling is possible.
			Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
		}

		public override async System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
		{
			try
			{
				await m_editor.Tests.Cancel();
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error cancelling test | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}
		}

		protected virtual void OnModelChanged()
		{
			// Any status other than Running, such as Idle, disables the command.
			CanExecute = TestingState.Running == m_editor.Tests.Status;
		}
	}
}
