/*
 * Opens one test item as an editor code, either inserted at a fixed index or added after the
 * current code. It then copies the test's last result onto the opened code. The item and options
 * are fixed at construction, and CanExecute is computed there from the item.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class TestsOpenOneCommand<TEditor> : EditorCommand<TEditor>, IOneCommand<ITestItem> where TEditor : IMainEditor
	{
		protected readonly AddOptions             m_options;
		protected          ITestItem              m_item;
		/// <summary>
		/// When this is set, Execute inserts at this index with m_options. When it is null, Execute
		/// adds after the current code and m_options is not used.
		/// </summary>
		protected          System.Nullable<int>   m_index;

		protected TestsOpenOneCommand(TEditor editor, AddOptions addOptions, ITestItem item)
		{
			m_editor     = editor;
			m_options    = addOptions;
			m_item       = item;
			CanExecute   = CanExecuteWith(item);
		}

		protected TestsOpenOneCommand(TEditor editor, AddOptions addOptions, ITestItem item, int index)
		{
			m_editor     = editor;
			m_options    = addOptions;
			m_item       = item;
			m_index      = index;
			CanExecute   = CanExecuteWith(item);
		}

		public virtual bool CanExecuteWith(ITestItem item)
		{
			// Only items that hold a StoredTest can be opened.
			return item.TryGet(out StoredTest _);
		}

		public async System.Threading.Tasks.Task Execute(CommandArgs<ITestItem> args, System.Threading.CancellationToken token)
		{
			try
			{
				if (args.Argument.TryGet(out StoredTest code))
				{
					System.Nullable<bool> result;
					if (m_index != null) result = await m_editor.Codes.TryInsert(m_index.Value, code, m_options);
					else result = await m_editor.Codes.TryAddAfterCurrent(code);

					// The result is copied only when the add returned true and the code is found
					// again by its id. False or null skips the copy.
					if (result == true && m_editor.Codes.TryFind(code.Id, out ICodeItem codeItem))
					{
						codeItem.LastResult = args.Argument.LastResult;
					}
				}
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error opening one test | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}
		}

		public override async System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
		{
			// With no item there is nothing to open.
			if (m_item is null) return;
			await Execute(new CommandArgs<ITestItem>(m_item), token);
		}
	}
}
