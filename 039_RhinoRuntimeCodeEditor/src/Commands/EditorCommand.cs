using System;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Simple command without arguments in the editor
    /// </summary>
    public abstract class EditorCommand<TEditor> : Command, IEditorCommand
        where TEditor : IEditor
    {
        /// <summary>
        /// Each command instance gets its own message identity for its error messages.
        /// </summary>
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected TEditor m_editor;

        protected EditorCommand()
        {
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <returns></returns>
        protected abstract string GetErrorMessage();

        /// <summary>
        /// Binds an editor model to the command.
        /// </summary>
        void IEditorCommand.Bind(IEditor editor)
        {
            // Binding through the interface rejects editors of the wrong type with an exception
            // instead of binding them.
            if (editor is TEditor ed)
            {
                Bind(ed);
            }
            else
            {
                throw new ArgumentTypeException(nameof(editor), typeof(TEditor));
            }
        }

        /// <summary>
        /// Binds an editor model to the command.
        /// </summary>
        public virtual void Bind(TEditor editor)
        {
            // Subclasses that override this must call the base first so m_editor is set before
            // they use it.
            m_editor = editor;
        }
    }

    /// <summary>
    /// Editor owned command with arguments.
    /// </summary>
    public abstract class EditorCommand<TEditor, TArgs>
        : Command<TArgs>, IEditorCommand
        where TEditor : IEditor
    {
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected TEditor m_editor;

        protected EditorCommand()
        {
        }

        protected EditorCommand(TArgs defaultArgs)
            : base(defaultArgs)
        {
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <returns></returns>
        protected abstract string GetErrorMessage();

        /// <summary>
        /// Binds an editor model to the command.
        /// </summary>
        void IEditorCommand.Bind(IEditor editor)
        {
            // Binding through the interface rejects editors of the wrong type with an exception
            // instead of binding them.
            if (editor is TEditor ed)
            {
                Bind(ed);
            }
            else
            {
                throw new ArgumentTypeException(nameof(editor), typeof(TEditor));
            }
        }

        /// <summary>
        /// Binds an editor model to the command.
        /// </summary>
        public virtual void Bind(TEditor editor)
        {
            m_editor = editor;
        }
    }

    /// <summary>
    /// Editor owned command with a switch/toggle argument.
    /// </summary>
    public abstract class EditorSwitchCommand<TEditor, TMode>
        : SwitchCommand<TMode>, IEditorSwitchCommand<TMode>
        where TEditor : IEditor
    {
        protected readonly Guid m_msgId = Guid.NewGuid();
        protected TEditor m_editor;
        
        protected EditorSwitchCommand(TMode defaultMode)
            : base(defaultMode)
        {
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <returns></returns>
        protected abstract string GetErrorMessage();

        /// <summary>
        /// Binds an editor model to the command.
        /// </summary>
        void IEditorCommand.Bind(IEditor editor)
        {
            // Binding through the interface rejects editors of the wrong type with an exception
            // instead of binding them.
            if (editor is TEditor ed)
            {
                Bind(ed);
            }
            else
            {
                throw new ArgumentTypeException(nameof(editor), typeof(TEditor));
            }
        }

        /// <summary>
        /// Binds an editor model to the command.
        /// </summary>
        public virtual void Bind(TEditor editor)
        {
            m_editor = editor;
        }
    }
}
