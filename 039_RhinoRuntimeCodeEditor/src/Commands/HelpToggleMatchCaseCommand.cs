/*
 * Toggles case-sensitive matching in the help search. Switch writes the mode into IsCaseSensitive,
 * and OnModelChanged reads it back into Mode. OnModelChanged also enables the toggle only when
 * help has libraries, and changes to either property trigger it. The toggle starts off; a failed
 * write is logged and pushed as an error.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class HelpToggleMatchCaseCommand<TEditor> :
      EditorToggleCommand<TEditor>
      where TEditor:IEditor
    {
        protected HelpToggleMatchCaseCommand()
          : base(false)
        { }

        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.HasLibraries));
            Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.IsCaseSensitive));
        }

        public override Task Switch(
          bool mode, CancellationToken token)
        {
            try
            {
                m_editor.Help.IsCaseSensitive = mode;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error(
                  $"Error toggling case-sensitive | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_editor.Help.IsCaseSensitive;
            // With no help libraries, the toggle is disabled but still shows the current case
            // setting.
            CanExecute = m_editor.Help.HasLibraries;
        }
        #endregion
    }
}
