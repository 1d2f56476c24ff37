/*
 * Clears the examples search by setting the filters aspect's search term to an empty string. The
 * command stays enabled only while a search term exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Represents a command to clear the currently active examples search
    /// (for all intents and purposes, clearing the search term)
    /// </summary>
    public abstract class ExamplesClearSearchCommand<TEditor> : EditorCommand<TEditor>
        where TEditor : IEditor
    {
        #region CTOR
        protected ExamplesClearSearchCommand()
        { }
        #endregion
        #region EditorCommand Members
        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            // Runs the base binding first, then ties CanExecute to the filters aspect's
            // HasSearchTerm. The filters aspect must implement INotifier, or the cast in that
            // binding throws.
            base.Bind(editor);

            // Notify changes to HasSearchTerm
            Bind<bool>((v) => CanExecute = v, (INotifier)editor.Examples.FiltersAspect, nameof(ILibraryFiltersAspect.HasSearchTerm));
        }

        public override Task Execute(CancellationToken token)
        {
            try
            {
                // A failure while setting the term is logged and pushed as an error prompt. The
                // method completes synchronously either way.
                m_editor.Examples.FiltersAspect.SearchTerm = string.Empty;
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error clearing examples search | {ex}");
                m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}
