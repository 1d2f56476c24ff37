/*
 * Toggle command base that holds an editor of type TEditor and a per-instance message id. The
 * explicit IEditorCommand.Bind accepts any IEditor but forwards only a TEditor to the typed Bind;
 * any other editor throws ArgumentTypeException.
 */
using System;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class EditorToggleCommand<TEditor> : ToggleCommand, IEditorToggleCommand
        where TEditor:IEditor
    {
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected TEditor m_editor;

        protected EditorToggleCommand(bool defaultMode)
          : base(defaultMode)
        { }

        #region Methods

        protected abstract string GetErrorMessage();

        void IEditorCommand.Bind(IEditor editor)
        {
            if (editor is TEditor e)
            {
                Bind(e);
                return;
            }

            throw new ArgumentTypeException(nameof(editor), typeof(TEditor));
        }

        public virtual void Bind(TEditor editor)
        {
            m_editor = editor;
        }

        #endregion
    }
}
