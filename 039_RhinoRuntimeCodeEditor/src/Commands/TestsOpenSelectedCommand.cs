/*
 * Opens the first selected test after the current editor code and carries over its last result.
 * The command is enabled whenever the tests aspect reports a selection.
 */
using System;
using System.Linq;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class TestsOpenSelectedCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
	{
		protected TestsOpenSelectedCommand()
		{

		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.HasSelected));
		}

		public override async System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
		{
			try
			{
				if (m_editor.Tests.TryGetSelected(out var codes))
				{
					// Only the first of several selected tests is opened, and an empty selection
					// gives null, so nothing happens.
					var test = codes.FirstOrDefault();
					if (test is not null && test.TryGet(out StoredTest code))
					{
						var result = await m_editor.Codes.TryAddAfterCurrent(code);
						// The last result is copied only if adding succeeded and the new code is
						// found by its id.
						if (result && m_editor.Codes.TryFind(code.Id, out ICodeItem codeItem))
						{
							codeItem.LastResult = test.LastResult;
						}
					}
				}
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error opening selected test | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}
		}

		protected virtual void OnModelChanged()
		{
			CanExecute = m_editor.Tests.HasSelected;
		}
	}
}
