using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Filter the site library (like by language).
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The site aspect type.
    /// </typeparam>
    /// <typeparam name="TMenu">
    /// The menu host type.
    /// </typeparam>
    public abstract class SiteFilterCommand<TEditor, TAspect, TMenu> : LibraryToggleCommand<TEditor, TAspect>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        /// <inheritdoc/>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            var aspect = GetSiteLibraryAspect(editor);
            Bind(OnModelChanged, aspect, nameof(ISiteAspect.HasLibrary));
            // Filter state lives on a separate aspect, so its IsFiltering change is bound on its
            // own.
            Bind(OnModelChanged, aspect.FiltersAspect, nameof(ISiteFiltersAspect.IsFiltering));
        }

        /// <inheritdoc/>
        public override Task Switch(bool mode, CancellationToken token)
        {
            // NOTE: this doesn't mean this command is filtering, that's what Mode is for
            var aspect = GetSiteLibraryAspect(m_editor);
            // Switch ignores the mode argument; it only builds and shows the filter menu, and the
            // clicked item makes the change.
            var filters = aspect.FiltersAspect;

            // create menu with filter items to choose from
            var menu = CreateMenu();

            // always add a "no filters" thing
            AppendFilterResetButton(menu, filters.IsFiltering, filters.IsFiltering, () => filters.Reset());

            // append known languages (as buttons enabled by spec)
            var compare = m_editor.Languages.GetLanguageComparer();
            // Languages are ordered with the editor's language comparer so the menu order matches
            // the rest of the editor.
            var specs = aspect.GetFilterLanguages().OrderBy(e => e.Id, compare);
            foreach (var spec in specs)
            {
                var id = spec.Id;
                var family = id.Taxon.Family;
                var major = id.Version.Major;
                // Clicking filters by family and major version, not the exact version, so every
                // minor version of that major is shown.
                var byMajo = new MajorFamilyLanguageSpec(family, major);

                var toggled = filters.HasLanguageFilter
                           && filters.LanguageFilter.Matches(id);
                // Each lambda captures its own byMajo from inside the loop, so every button
                // applies its own language.
                AppendFilterLanguageButton(menu, id, true, toggled, () => FilterByLanguage(byMajo));
            }
            AppendSeparator(menu);

            // always add a toggle for "show all" / "hide all"
            AppendFilterHiddenButton(
                menu,
                filters.CanEnumerateUnknowns,
                filters.EnumerateUnknowns,
                () => filters.EnumerateUnknowns = !filters.EnumerateUnknowns);

            AppendAdditionalMenus(menu);

            ShowMenu(menu);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Create the <typeparamref name="TMenu"/>.
        /// </summary>
        /// <returns>
        /// The <typeparamref name="TMenu"/>.
        /// </returns>
        protected abstract TMenu CreateMenu();

        /// <summary>
        /// Append the filter reset item (usually at the top).
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        /// <param name="enabled">
        /// True if filter can be reset, false if not.
        /// </param>
        /// <param name="toggled">
        /// True if filtering, false if not.
        /// </param>
        /// <param name="onClick">
        /// The on-click action.
        /// </param>
        protected abstract void AppendFilterResetButton(TMenu menu, bool enabled, bool toggled, Action onClick);

        /// <summary>
        /// Append the filter language button for a <see cref="LanguageFilter"/>.
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        /// <param name="id">
        /// The known <see cref="LanguageIdentity"/>.
        /// </param>
        /// <param name="enabled">
        /// True if filter can be toggled for language, false if not.
        /// </param>
        /// <param name="toggled">
        /// True if filtering with language, false if not.
        /// </param>
        /// <param name="onClick">
        /// The on-click action.
        /// </param>
        protected abstract void AppendFilterLanguageButton(
            TMenu menu,
            LanguageIdentity id,
            bool enabled,
            bool toggled,
            Action onClick);

        /// <summary>
        /// Append the filter unknown item (usually at the bottom).
        /// </summary>
        /// <param name="menu">
        /// The <typeparamref name="TMenu"/>.
        /// </param>
        /// <param name="enabled">
        /// True if filter can toggle unknown visibility, false if not.
        /// </param>
        /// <param name="toggled">
        /// True if filtering, false if not.
        /// </param>
        /// <param name="onClick">
        /// The on-click action.
        /// </param>
        protected abstract void AppendFilterHiddenButton(TMenu menu, bool enabled, bool toggled, Action onClick);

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
            var aspect = GetSiteLibraryAspect(m_editor);
            // Mode tracks filtering state on the library, not whether the menu is open.
            Mode = aspect.FiltersAspect.IsFiltering;
            // Filtering is possible whenever a library is loaded.
            CanExecute = aspect.HasLibrary;
        }

        /// <summary>
        /// Gets the aspect that gives access to the <see cref="ISiteAspect"/> with
        /// language filtering <see cref="ILibrary"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="ISiteAspect"/> with language filtering
        /// <see cref="ILibrary"/>.
        /// </returns>
        protected abstract override TAspect GetSiteLibraryAspect(TEditor editor);

        /// <summary>
        /// Apply a filter <see cref="LanguageSpec"/> to the library.
        /// </summary>
        /// <param name="spec">
        /// The <see cref="LanguageSpec"/>.
        /// </param>
        protected void FilterByLanguage(LanguageSpec spec)
        {
            try
            {
                var aspect = GetSiteLibraryAspect(m_editor);
                // Without a library the filter is left unchanged and no error is shown.
                if (aspect.HasLibrary)
                {
                    aspect.FiltersAspect.LanguageFilter = spec;
                }
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error applying language filter to site library | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }
        }
    }

    /// <summary>
    /// Clear the site library language filter (show all).
    /// </summary>
    /// <typeparam name="TEditor">
    /// The editor type.
    /// </typeparam>
    /// <typeparam name="TAspect">
    /// The <see cref="ISiteAspect"/> type.
    /// </typeparam>
    public abstract class SiteClearFilterCommand<TEditor, TAspect> : LibraryCommand<TEditor, TAspect>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        /// <inheritdoc/>
        public override Task Execute(CancellationToken token)
        {
            try
            {
                var aspect = GetLibraryAspect(m_editor);
                // Without a library there is nothing to reset, so the command does nothing
                // quietly.
                if (aspect.HasLibrary)
                {
                    aspect.FiltersAspect.Reset();
                }
            }
            catch (Exception ex)
            {
                // NOTE: logging can throw due to bad string format
                RhinoCode.Logger.Error($"Error clearing site library language filter | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage()));
            }

            return Task.CompletedTask;
        }
    }
}
