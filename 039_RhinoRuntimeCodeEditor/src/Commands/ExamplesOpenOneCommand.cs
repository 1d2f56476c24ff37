/*
 * Opens one example item by adding a copy of its code to the editor's codes. With an index, the
 * copy is inserted at that position; otherwise it goes after the current code. Items that yield no
 * ICode are skipped, and any exception is logged and shown as an error message on the editor's
 * message stack.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class ExamplesOpenOneCommand<TEditor, TAspect> :
      SiteOpenOneCommand<TEditor, TAspect>
      where TEditor:IEditor
      where TAspect:IExamplesAspect
    {
        protected ExamplesOpenOneCommand(TEditor editor,
          AddOptions addOptions, IExampleItem item)
          : base(editor, addOptions, item)
        {}

        protected ExamplesOpenOneCommand(TEditor editor,
          AddOptions addOptions, IExampleItem item, int index)
          : base(editor, addOptions, item, index)
        { }

        #region Methods

        public override async Task Execute(
          CommandArgs<ILibraryItem> args, CancellationToken token)
        {
            try
            {
                // When TryGet finds no code in the item, nothing is opened and no error is
                // reported.
                if (args.Argument.TryGet(out ICode code))
                {
                    if (m_index.HasValue)
                        await m_editor.Codes.TryInsertCopy(
                          m_index.Value, code, m_options);
                    else
                        await m_editor.Codes.TryAddCopyAfterCurrent(code, m_options);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error opening one example | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }
        }
        #endregion
    }
}
