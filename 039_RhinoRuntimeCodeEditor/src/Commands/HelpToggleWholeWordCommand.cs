/*
 * Toggles whole-word matching in the help search. Switch writes the mode into IsWholeWord, and
 * OnModelChanged reads it back into Mode. OnModelChanged also enables the toggle only when help
 * has libraries. The toggle starts off; a failed write is logged and pushed as an error.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class HelpToggleWholeWordCommand<TEditor> :
        EditorToggleCommand<TEditor>
      where TEditor:IEditor
    {
        protected HelpToggleWholeWordCommand()
          : base(false)
        { }
        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.HasLibraries));
            Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.IsWholeWord));
        }

        public override Task Switch(
          bool mode, CancellationToken token)
        {
            try
            {
                m_editor.Help.IsWholeWord = mode;
            }
            catch(Exception ex)
            {
                RhinoCode.Logger.Error(
                  $"Error toggling whole-word | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_editor.Help.IsWholeWord;
            // Example: after HasLibraries turns false, Mode still reflects IsWholeWord but
            // CanExecute becomes false.
            CanExecute = m_editor.Help.HasLibraries;
        }
        #endregion
    }
}
