using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Changes the library directory for a <see cref="ISiteAspect"/>.
    /// </summary>
    /// <remarks>
    /// Changes directory based on the last used directory.
    /// </remarks>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TParent">
    /// The parent host context type.
    /// </typeparam>
    /// <typeparam name="TMenu">
    /// The menu host type.
    /// </typeparam>
    public abstract class SiteChangeDirectoryCommand<TEditor, TParent, TMenu>
        : ChangeDirectoryCommand<TEditor, TParent>
        where TEditor : IEditor
    {
        /// <inheritdoc/>
        protected SiteChangeDirectoryCommand()
        {
            // Stays executable until the first model change sets it from CanChangeDirectory.
            CanExecute = true; // start off as true until overridden
        }

        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Re-evaluates CanExecute whenever the site aspect says directory changes become
            // allowed or blocked.
            Bind(OnModelChanged, GetSiteAspect(editor), nameof(ISiteAspect.CanChangeDirectory));
        }

        /// <summary>
        /// Gets the aspect that gives access to the <see cref="ISiteAspect"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="ISiteAspect"/>.
        /// </returns>
        protected abstract ISiteAspect GetSiteAspect(TEditor editor);

        /// <inheritdoc/>
        public override Task Execute(TParent parent, CancellationToken token)
        {
            var recents = GetRecentsAspect();
            // With no recent entries the menu is skipped and the plain directory chooser from the
            // base command runs straight away.
            if (recents is not null && recents.Count > 0)
            {
                var menu = CreateMenu();
                // The first menu entry falls back to the base command's chooser, so picking a new
                // folder is always possible.
                AppendOpenNewButton(menu, () => base.Execute(parent, token));
                AppendSeparator(menu);
                // Newest first: the entry with the largest TimeStamp is listed at the top.
                var reversed = recents.GetExisting().OrderByDescending(e => e.TimeStamp);
                foreach (var recent in reversed)
                {
                    // Recents whose site cannot be resolved are still listed, but the button is
                    // disabled through hasSite.
                    var hasSite = recent.TryGetSite(out var site);
                    AppendOpenButton(menu, hasSite, site, recent.Uri, () =>
                    {
                        // Guards the click when no site was resolved, since OpenDirectory needs a
                        // site.
                        if (site is null)
                            return;
                        OpenDirectory(site, recent.Uri);
                    });
                }

                AppendAdditionalMenus(menu);
                ShowMenu(menu);

                // The menu acts on its own through the button callbacks, so the command finishes
                // without waiting for a choice.
                return Task.CompletedTask;
            }

            return base.Execute(parent, token);
        }

        /// <inheritdoc/>
        protected override Task Open(IStorageSite site, Uri uri)
        {
            var aspect = GetSiteAspect(m_editor);
            return aspect.Open(site, uri);
        }

        /// <inheritdoc/>
        protected override Task Close()
        {
            var aspect = GetSiteAspect(m_editor);
            return aspect.Close();
        }

        /// <inheritdoc/>
        protected override bool TryGetCurrentDest(out Destination dest)
        {
            dest = null;
            var aspect = GetSiteAspect(m_editor);
            // A current destination exists only when a library is loaded and it has a site;
            // otherwise dest stays null and false is returned.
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
        /// Create the <typeparamref name="TMenu"/>.
        /// </summary>
        /// <returns>
        /// The <typeparamref name="TMenu"/>.
        /// </returns>
        protected abstract TMenu CreateMenu();

        /// <summary>
        /// Append the menu button that opens a new directory for choosing.
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        /// <param name="onClick">
        /// The on-click action.
        /// </param>
        protected abstract void AppendOpenNewButton(TMenu menu, Action onClick);

        /// <summary>
        /// Append the menu button that opens the recent directory and site.
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        /// <param name="enabled">
        /// True is the site is enabled, false if not.
        /// </param>
        /// <param name="site">
        /// The <see cref="IStorageSite"/>.
        /// </param>
        /// <param name="uri">
        /// The recent directory <see cref="Uri"/>.
        /// </param>
        /// <param name="onClick">
        /// The on-click action.
        /// </param>
        protected abstract void AppendOpenButton(TMenu menu, bool enabled, IStorageSite? site, Uri uri, Action onClick);

        /// <summary>
        /// Append a menu separator if there were previous buttons.
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        protected abstract void AppendSeparator(TMenu menu);

        /// <summary>
        /// Show the menu.
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        protected abstract void ShowMenu(TMenu menu);

        /// <summary>
        /// Append any additional menus if needed.
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        /// <remarks>
        /// Does nothing by default.
        /// </remarks>
        protected virtual void AppendAdditionalMenus(TMenu menu)
        {
            // does nothing by default
        }

        /// <summary>
        /// Handle on model changed.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            // Only the directory-change permission controls this command; having a library is not
            // required.
            CanExecute = GetSiteAspect(m_editor).CanChangeDirectory;
        }

        /// <summary>
        /// Open a directory <see cref="Uri"/> for a storage site.
        /// </summary>
        /// <param name="site">
        /// The <see cref="IStorageSite"/>.
        /// </param>
        /// <param name="uri">
        /// The directory <see cref="Uri"/>.
        /// </param>
        /// <returns>
        /// A new <see cref="Task"/>.
        /// </returns>
        protected Task OpenDirectory(IStorageSite site, Uri uri)
        {
            try
            {
                // The action scope is disposed when this method returns, which may happen before
                // the returned task finishes.
                using var _ = m_editor.Actions.With(CreateAction(new Destination(site, uri)));
                // Open runs inside the action so the editor records it against the destination
                // directory.
                return _.TryExecute(async () => await Open(site, uri));
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error opening recent directory | {ex}");
                // Only synchronous failures land here; an exception thrown later inside the
                // awaited Open is carried by the returned task.
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }

            return Task.CompletedTask;
        }
    }
}
