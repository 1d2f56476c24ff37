/*
 * Moves the help search to its next match. It is enabled only while there are codes, help is not
 * refreshing and the search criteria has a term. This is re-evaluated when HasCodes, IsRefreshing
 * or HasSearchCriteria changes.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class HelpNextTermCommand<TEditor> :
      EditorCommand<TEditor>
      where TEditor:IEditor
    {
        protected HelpNextTermCommand()
        { }

        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Codes,
              nameof(ICodesAspect.HasCodes));
            Bind(OnModelChanged, editor.Help,
              nameof(IHelpAspect.IsRefreshing));
            Bind(OnModelChanged, editor.Help,
              nameof(IHelpAspect.HasSearchCriteria));
        }

        public override async Task Execute(CancellationToken token)
        {
            try
            {
                await m_editor.Help.NextTerm();
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error(
                  $"Error selecting next help search match | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }
        }

        protected virtual void OnModelChanged()
        {
            // Example: with codes open and help idle but no search term, HasSearchTerm is false
            // and the command is disabled.
            CanExecute = m_editor.Codes.HasCodes &&
              !m_editor.Help.IsRefreshing &&
              m_editor.Help.Criteria.HasSearchTerm;
        }
        #endregion
    }
}
