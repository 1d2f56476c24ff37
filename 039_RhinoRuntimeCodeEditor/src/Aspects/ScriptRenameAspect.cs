/*
 * Holds the editor state for renaming an existing code item. The current title is split into a
 * name and an extension when the object is built. CanRename is then recomputed whenever the name
 * or the selected extension changes. It starts false, and becomes true only when the combined name
 * is usable and differs from the current title. TryGet then builds the target URI beside the
 * item's current location.
 */
using System;
using System.ComponentModel;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    public abstract class ScriptRenameAspect : ScriptEditAspect, IScriptRenameAspect
    {
        protected readonly ICode m_code;

        protected bool m_canRename = false;
        public bool CanRename
        {
            get => m_canRename;
            protected set
            {
                if (m_canRename != value)
                {
                    m_canRename = value;
                    OnPropertyChanged(nameof(CanRename));
                }
            }
        }
            
        protected ScriptRenameAspect(IMessageTipAspect tip, LanguageIdentity identity, ICode code)
            : base(tip, identity)
        {
            m_code = code;
            SplitNameExtension();
            Bind(OnExtChanged, m_extensions, nameof(m_extensions.CurrentIndex));
        }

        /// <summary>
        /// Same as the other constructor, except that the base is built without a language
        /// identity.
        /// </summary>
        protected ScriptRenameAspect(IMessageTipAspect tip, ICode code)
            : base(tip)
        {
            m_code = code;
            SplitNameExtension();
            Bind(OnExtChanged, m_extensions, nameof(m_extensions.CurrentIndex));
        }

        public virtual bool TryGet(out Uri uri, out string name)
        {
            name = GetNameWithExtension();
            if (m_code.Uri != null)
                uri = new Uri(m_code.Uri, name);
            else
                uri = new Uri(name, UriKind.Relative);
            return true;
        }

        protected override void OnNameChanged()
        {
            base.OnNameChanged();
            // The != comparison is case-sensitive, so changing "A.py" to "a.py" counts as a
            // rename.
            CanRename = (IsExtensionOnly || HasName) && GetNameWithExtension() != m_code.Title;
        }

        protected virtual void OnExtChanged()
        {
            // Uses the same rule as OnNameChanged, so the flag stays consistent whether the name
            // or the extension changed last.
            CanRename = (IsExtensionOnly || HasName) && GetNameWithExtension() != m_code.Title;
        }

        void SplitNameExtension()
        {
            // A null title is treated as empty, and a title with no recognised extension becomes
            // the whole name.
            var t = m_code.Title ?? string.Empty;
            if (TryGetExtensionFromName(t.ToLower(), out string ext))
                m_name = t.Replace(ext, string.Empty);
            else
                m_name = t;
        }
    }
}
