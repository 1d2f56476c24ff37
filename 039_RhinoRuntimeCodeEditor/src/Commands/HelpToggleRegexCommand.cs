/*
 * Toggles regular-expression matching in the help search. Switch writes the mode into IsRegex, and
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
    public abstract class HelpToggleRegexCommand<TEditor> :
        EditorToggleCommand<TEditor>
      where TEditor:IEditor
    {

        protected HelpToggleRegexCommand()
          : base(false)
        { }

        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.HasLibraries));
            Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.IsRegex));
        }

        public override Task Switch(
          bool mode, CancellationToken token)
        {
            try
            {
                m_editor.Help.IsRegex = mode;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error(
                  $"Error toggling regex | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_editor.Help.IsRegex;
            // Both bindings share this handler, so Mode and CanExecute are refreshed together when
            // either IsRegex or HasLibraries changes.
            CanExecute = m_editor.Help.HasLibraries;
        }
        #endregion
    }
}
