/*
 * Opens the first selected item of the examples library aspect by adding a copy of its code after
 * the current code, using the add options given at construction. With nothing selected, or a
 * selection without code, it does nothing. Exceptions are logged and pushed as an error message.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class ExamplesOpenSelectedCommand<TEditor, TAspect> :
      SiteOpenSelectedCommand<TEditor, TAspect>
      where TEditor:IEditor
      where TAspect:IExamplesAspect
    {
        protected ExamplesOpenSelectedCommand(AddOptions addOptions)
          : base(addOptions)
        { }

        #region Methods

        public override async Task Execute(CancellationToken token)
        {
            try
            {
                // Only the first selected item is used; any further selections are ignored.
                if (GetLibraryAspect(m_editor).TryGetFirstSelected(
                  out var item))
                {
                    if(item.TryGet(out ICode code))
                        await m_editor.Codes.TryAddCopyAfterCurrent(code, m_options);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error opening selected example | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }
        }
        #endregion
    }
}
