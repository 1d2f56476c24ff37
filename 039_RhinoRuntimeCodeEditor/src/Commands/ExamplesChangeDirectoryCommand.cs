/*
 * Changes the directory the examples library is opened from by plugging the editor's examples
 * aspect into the generic directory-change command. Opening and closing go to that aspect, and the
 * current site and base URI are read from its library when one is loaded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class ExamplesChangeDirectoryCommand<TEditor, TParent>
        : ChangeDirectoryCommand<TEditor, TParent>
        where TEditor : IEditor
    {
        protected ExamplesChangeDirectoryCommand(TParent defaultArgs)
            : base(defaultArgs)
        {
            // The command is enabled from construction on, regardless of the editor's state.
            CanExecute = true;
        }

        /// <summary>
        /// Any exception from base.Execute, cancellation included, is logged and shown as an error
        /// prompt instead of reaching the caller.
        /// </summary>
        public override async Task Execute(TParent parent, CancellationToken token)
        {
            try
            {
                await base.Execute(parent, token);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error changing examples directory | {ex}");
                m_editor.Prompts.Messages.Push(new Message(m_errId, GetErrorMessage(), MessageKind.Error));
            }
        }

        protected override Task Open(IStorageSite site, Uri directoryUri)
                => m_editor.Examples.Open(site, directoryUri);

        protected override Task Close()
            => m_editor.Examples.Close();

        /// <summary>
        /// Succeeds only when a library is loaded and its Site is an IStorageSite. Otherwise site
        /// stays null and the method returns false.
        /// </summary>
        protected override bool TryGetCurrentSite(out IStorageSite site)
        {
            site = null;
            if (m_editor.Examples.HasLibrary)
            {
                if (m_editor.Examples.Site is IStorageSite current)
                {
                    site = current;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports the loaded library's Base URI. It returns false with a null uri when no library
        /// is loaded or the library isn't an ILibrary.
        /// </summary>
        protected override bool TryGetCurrentUri(out Uri uri)
        {
            uri = null;
            if (m_editor.Examples.HasLibrary)
            {
                if (m_editor.Examples.Library is ILibrary current)
                {
                    uri = current.Base;
                    return true;
                }
            }
            return false;
        }
    }
}
