using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Toggles search <see cref="ISearchAspect.IsRegex"/> where mode is flipped
    /// using <see cref="NextMode"/>.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    public abstract class SearchToggleRegexCommand<TEditor> : SearchToggleCommand<TEditor> where TEditor : IEditor
    {
        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            // The base binding runs first so the shared toggle wiring exists before this command
            // adds its own property listener.
            base.Bind(editor);
            // Any change to IsRegex, including one made outside this command, re-syncs Mode
            // through OnModelChanged.
            Bind(OnModelChanged, editor.Search, nameof(ISearchAspect.IsRegex));
        }

        /// <inheritdoc/>
        public override Task Switch(bool mode, CancellationToken token)
        {
            try
            {
                // Errors are reported to the editor's message list instead of being thrown, so a
                // failed toggle leaves the command usable.
                m_editor.Search.IsRegex = mode;
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error toggling regex | {ex}");
                m_editor.Messages.Push(new Models.Message(m_msgId, GetErrorMessage()));
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            // Mode mirrors the model directly, so it reflects IsRegex after the base handler has
            // run.
            Mode = m_editor.Search.IsRegex;
        }
    }

    /// <summary>
    /// Toggle search <see cref="ISearchAspect.IsActiveCodeOnly"/> while wiring
    /// the toggle state to be inverted.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    public abstract class SearchToggleActiveOnlyCommand<TEditor> : SearchToggleCommand<TEditor> where TEditor : IEditor
    {
        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // NOTE: "Active" is a fake toggle mode derived from the underlining model's
            // IsActiveCodeOnly value.
            Bind(OnModelChanged, editor.Search, nameof(ISearchAspect.IsActiveCodeOnly));
        }

        /// <inheritdoc/>
        protected override bool NextMode()
        {
            // Returning the current Mode rather than its inverse works because Mode is already the
            // inverse of IsActiveCodeOnly; passing it to Switch flips the model.
            return Mode;
        }

        /// <inheritdoc/>
        public override Task Switch(bool mode, CancellationToken token)
        {
            try
            {
                // Setting this raises the bound property change, which recomputes Mode as its
                // inverse.
                m_editor.Search.IsActiveCodeOnly = mode;
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error toggling active-only | {ex}");
                m_editor.Messages.Push(new Models.Message(m_msgId, GetErrorMessage()));
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            // NOTE: "Active" toggle is the inverse of the underlining search model
            // property, "IsActiveCodeOnly"
            Mode = !m_editor.Search.IsActiveCodeOnly;
        }
    }
}
