using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Clear the library directory for a <see cref="ISiteAspect"/>.
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TParent">
    /// The parent host context type.
    /// </typeparam>
    public abstract class SiteClearDirectoryCommand<TEditor, TParent> : ChangeDirectoryCommand<TEditor, TParent>
        where TEditor : IEditor
    {
        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            var aspect = GetSiteLibraryAspect(editor);
            // Both properties feed CanExecute, so a change to either must re-evaluate it.
            Bind(OnModelChanged, aspect, nameof(ISiteAspect.HasLibrary));
            Bind(OnModelChanged, aspect, nameof(ISiteAspect.CanChangeDirectory));
        }

        /// <summary>
        /// Gets the aspect that gives access to the <see cref="ISiteAspect"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="ISiteAspect"/>.
        /// </returns>
        protected abstract ISiteAspect GetSiteLibraryAspect(TEditor editor);

        /// <inheritdoc/>
        protected override Task Open(IStorageSite site, Uri uri)
        {
            var aspect = GetSiteLibraryAspect(m_editor);
            return aspect.Open(site, uri);
        }

        /// <inheritdoc/>
        protected override Task Close()
        {
            var aspect = GetSiteLibraryAspect(m_editor);
            return aspect.Close();
        }

        /// <inheritdoc/>
        protected override Task<Destination> TryGetNextDest(TParent parent, CancellationToken token)
        {
            // An empty destination is the next target, so running this command closes the library
            // instead of choosing a new folder.
            return Task.FromResult(Destination.Empty);
        }

        /// <inheritdoc/>
        protected override bool TryGetCurrentDest(out Destination dest)
        {
            dest = null;
            var aspect = GetSiteLibraryAspect(m_editor);
            if (aspect.HasLibrary)
            {
                var site = aspect.Site;
                if (site is not null)
                {
                    dest = new Destination(site, aspect.Library.Base);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handle on model changed.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            var aspect = GetSiteLibraryAspect(m_editor);
            // Clearing needs a loaded library and permission to change directory; missing either
            // disables the command.
            CanExecute = aspect.HasLibrary && aspect.CanChangeDirectory;
        }
    }

}
