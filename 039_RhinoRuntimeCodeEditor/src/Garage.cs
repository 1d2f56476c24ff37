/*
 * Manages the garage's ordered list of tool boxes: a recents box created at construction, plus
 * code, library and site boxes appended later. Every append or drop rebuilds the list sorted by
 * box kind and adjusts the selection. Dropped boxes are disposed. Subclasses supply the languages
 * aspect, the recents box, and the storage-site theme and prompt used when a folder is picked.
 * Bindings pass the garage's MessageStack to the languages aspect and the recents codes, and
 * failures while storing or loading preferences are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor
{
    public abstract class Garage : SelectListAspect<IGarageToolBox>, IGarage
    {
        /// <summary>
        /// Backing field for IsBusy; write through the setter so that a change raises
        /// PropertyChanged.
        /// </summary>
        protected bool m_busy;
        protected readonly LaunchConfigs m_configs;
        protected ILanguagesAspect m_languages;
        protected IGarageRecents m_recents;

        protected readonly MessageStack m_messages = new MessageStack();

        public bool IsBusy
        {
            get => m_busy;
            protected set
            {
                if (m_busy != value)
                {
                    m_busy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }
        public IGarageRecents Recents => m_recents;
        public MessageStack Messages => m_messages;

        /// <summary>
        /// Order matters here: the languages aspect must exist before the recents codes receive it.
        /// The recents box is added to m_items directly, which skips AppendBox's sort and
        /// selection.
        /// </summary>
        protected Garage(LaunchConfigs configs) : base(0)
        {
            m_configs = configs;
            m_languages = CreateLanguagesAspect();
            m_recents = CreateRecentsBox();
            m_items.Add(m_recents);
            m_recents.Codes.Languages = m_languages;

            // Each binding, keyed on the Messages property, assigns the garage's MessageStack to
            // the languages aspect and to the recents codes, so all three report into the same
            // stack.
            this.Bind<MessageStack>(m => m_languages.Messages = m, this, nameof(Messages));
            this.Bind<MessageStack>(m => m_recents.Codes.Messages = m, this, nameof(Messages));
        }

        protected abstract ILanguagesAspect CreateLanguagesAspect();
        protected abstract IGarageRecents CreateRecentsBox();

        protected abstract StorageSiteTheme GetStorageSiteTheme();
        protected abstract string GetSiteOpenPrompt();

        public bool TryAppendEditor(IEditor editor, string title, string description, out IGarageToolBox box)
        {
            // The box address is the editor's config id in lower case, placed under garage/editor/
            // relative to RhinoCode.Base; an id of ABC gives .../garage/editor/abc.
            var baseUri = new System.Uri(RhinoCode.Base, $"garage/editor/{editor.Configs.Id.ToString().ToLower()}");
            var codeBox = new CodeToolBox(editor.Codes, baseUri, title, description);
            if (AppendBox(codeBox))
            {
                box = codeBox;
                return true;
            }
            box = null;
            return false;
        }
        public bool TryAppendLib<T>(T library, string title, string description, out IGarageToolBox box) where T : ILibrary
        {
            // Library boxes share the recents box's codes aspect instead of holding one of their
            // own.
            var libBox = new LibToolBox<T>(m_recents.Codes, library, title, description);
            if (AppendBox(libBox))
            {
                box = libBox;
                return true;
            }
            box = null;
            return false;
        }
        public bool TryAppendSite<TParent>(TParent parent, string title, string description, out IGarageToolBox box)
        {
            // Opens the local storage site for the parent with the subclass theme and asks for a
            // path with the subclass prompt. A null path appends nothing and returns false. The
            // using block disposes the context on both paths.
            var site = RhinoCode.StorageSites.LocalSite<TParent>();
            using (var context = site.Open(parent, GetStorageSiteTheme()))
            {
                var uri = context.GetPath(GetSiteOpenPrompt());
                if (!(uri is null))
                {
                    return TryAppendSite(site, uri, title, description, out box);
                }
                box = null;
                return false;
            }
        }
        public bool TryAppendSite(IStorageSite site, System.Uri uri, string title, string description, out IGarageToolBox box)
        {
            // The site box is loaded synchronously with no cancellation before it is appended, so
            // this call blocks until loading finishes.
            var siteBox = SiteToolBox.FromSite(m_recents.Codes, site, uri, title, description);
            siteBox.Load(CancellationToken.None);
            if (AppendBox(siteBox))
            {
                box = siteBox;
                return true;
            }
            box = null;
            return false;
        }

        public bool TryDropEditor(IEditor editor)
        {
            // The list is copied to an array first because DropBox changes m_items. Only the first
            // box whose codes match the editor's codes is dropped.
            var codeBoxes = m_items.OfType<CodeToolBox>().ToArray();
            foreach (var box in codeBoxes)
            {
                if (box.Codes == editor.Codes)
                {
                    return DropBox(box);
                }
            }
            return false;
        }
        public bool TryDropLib(ILibrary library)
        {
            var siteBoxes = m_items.OfType<SiteToolBox>().ToArray();
            foreach (var box in siteBoxes)
            {
                if (box.Base.Equals(library.Base))
                {
                    return DropBox(box);
                }
            }
            return false;
        }
        public bool TryDropSite(System.Uri uri)
        {
            // Matches on the box's base URI through Uri.Equals, and drops only the first match.
            var siteBoxes = m_items.OfType<SiteToolBox>().ToArray();
            foreach (var box in siteBoxes)
            {
                if (box.Base.Equals(uri))
                {
                    return DropBox(box);
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception from StorePrefs is logged through RhinoCode.Logger and reported as false.
        /// The base StorePrefs and LoadPrefs do nothing, so subclasses override them to persist
        /// state.
        /// </summary>
        public bool TryStorePrefs(IAspectPrefs prefs)
        {
            try
            {
                StorePrefs(prefs);
                return true;
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error storing preferences | {e}");
            }
            return false;
        }
        public bool TryLoadPrefs(IAspectPrefs prefs)
        {
            try
            {
                LoadPrefs(prefs);
                return true;
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error loading preferences | {e}");
            }
            return false;
        }
        public virtual void StorePrefs(IAspectPrefs prefs) { }
        public virtual void LoadPrefs(IAspectPrefs prefs) { }

        /// <summary>
        /// Rebuilds the whole list with the new box, sorts it by Kind, replaces the contents and
        /// selects the new box. It always returns true, so the Try methods can return false only
        /// because of earlier steps.
        /// </summary>
        protected bool AppendBox(IGarageToolBox box)
        {
            var toolBoxes = m_items.ToList();
            toolBoxes.Add(box);
            toolBoxes.Sort((a, b) => a.Kind.CompareTo(b.Kind));
            m_items.ReplaceAny(toolBoxes);
            Selected = box;
            return true;
        }
        /// <summary>
        /// Returns false without disposing when the box is not in the list. When
        /// GetIndexOfIfCurrent reports the box as current, its index goes to SetSelected after the
        /// re-sort. The box is disposed last, once it is already out of the list.
        /// </summary>
        protected bool DropBox(IGarageToolBox box)
        {
            if (m_items.Remove(box))
            {
                var isCurrent = GetIndexOfIfCurrent(box, out var index);
                var toolBoxes = m_items.ToList();
                toolBoxes.Sort((a, b) => a.Kind.CompareTo(b.Kind));
                m_items.ReplaceAny(toolBoxes);
                if (isCurrent)
                {
                    SetSelected(index);
                }
                box.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A code tool box of kind Recents at the fixed address garage/recents under
        /// RhinoCode.Base.
        /// </summary>
        public class RecentsBox : CodeToolBox, IGarageRecents
        {
            public RecentsBox(ICodesAspect codes, string title, string description) : base(GarageToolBoxKind.Recents, codes, new Uri(RhinoCode.Base, "garage/recents"), title, description)
            {
            }
        }
    }
}
