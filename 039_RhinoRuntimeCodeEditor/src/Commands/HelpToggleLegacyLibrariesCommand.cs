/*
 * Toggles whether the help aspect includes legacy libraries. Switch writes the chosen mode into
 * HasLegacyLibraries, and each change of that property is read back into Mode, so the toggle
 * follows the model however the model changes. A failed write is logged and pushed as an error
 * message.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class HelpToggleLegacyLibrariesCommand<TEditor> :
        EditorToggleCommand<TEditor>
      where TEditor:IEditor
    {
        protected HelpToggleLegacyLibrariesCommand(
          bool defaultMode)
          : base(defaultMode)
        {
            // Nothing in this class clears CanExecute, so the toggle stays enabled.
            CanExecute = true;
        }

        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Help,
              nameof(IHelpAspect.HasLegacyLibraries));
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            try
            {
                m_editor.Help.HasLegacyLibraries = mode;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error(
                  $"Error toggling legacy help libraries | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_editor.Help.HasLegacyLibraries;
        }
        #endregion
    }
}
