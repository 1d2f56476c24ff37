/*
 * Holds the editor state for creating a new script or test: a name kept by the shared edit base, a
 * list of templates to choose from, and a CanCreate flag that tells the view whether creation may
 * proceed. The generic base resolves the library path to an absolute base URI once, and TryGet
 * combines it with the current name to produce code, either from the chosen template or from the
 * latest matching language's starting text. Each concrete subclass decides CanCreate on every name
 * change, and its constructor calls OnNameChanged after the name is set so the flag is right
 * before any edit. The test variant also requires the library's finder to accept the name as a
 * test file, and shows or clears an error message to match.
 */
using System;
using System.Collections.Generic;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Testing;
using static Rhino.Runtime.Code.Editor.Models.MessageKind;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    public abstract class ScriptCreateAspect<TLibrary> : ScriptEditAspect, IScriptCreateAspect
        where TLibrary : ILibrary
    {
        public class TemplatesChoices : ChoiceListAspect<IScriptTemplate>
        {
            public TemplatesChoices(IEnumerable<IScriptTemplate> templates)
                : base(0)
            {
                m_items.AddMany(templates);
            }
        }

        protected readonly TLibrary m_library;
        protected readonly Uri m_baseUri;
        protected readonly TemplatesChoices m_templates;

        protected bool m_canChooseTemplate = true;
        /// <summary>
        /// With only one template there is nothing to pick, so this stays false even while
        /// m_canChooseTemplate is true.
        /// </summary>
        public bool CanChooseTemplate => m_templates.Count > 1 && m_canChooseTemplate;
        public IChoiceListAspect<IScriptTemplate> Templates => m_templates;

        protected bool m_canCreate = true;
        public bool CanCreate
        {
            get => m_canCreate;
            protected set
            {
                // The change event is raised only on a real transition, so repeated assignments of
                // the same value stay silent.
                if (m_canCreate != value)
                {
                    m_canCreate = value;
                    OnPropertyChanged(nameof(CanCreate));
                }
            }
        }

        protected ScriptCreateAspect(IMessageTipAspect tip, LanguageIdentity identity, TLibrary library, ILibraryPath path, IEnumerable<IScriptTemplate> templates)
            : base(tip, identity)
        {
            m_library = library;
            m_baseUri = path.ToAbsolute(library);
            m_templates = new TemplatesChoices(templates);
            // With IsExtensionOnly the name starts empty instead of taking the default name.
            m_name = IsExtensionOnly ? string.Empty : m_defaultName;
            // CanChooseTemplate is computed from the template count, so it is re-announced
            // whenever HasItems on the template list changes.
            Bind(
                () => OnPropertyChanged(nameof(CanChooseTemplate)),
                m_templates,
                nameof(m_templates.HasItems)
            );
        }

        public virtual bool TryGet(out ICode code)
        {
            code = null;
            var n = GetNameWithExtension();
            var uri = new Uri(m_baseUri, n);
            // A null current template, or one that cannot produce a script, falls through to the
            // language default below.
            if (m_templates.Current?.TryGetScript(uri, out var c) ?? false)
            {
                code = c;
                return true;
            }

            // If no language matches LanguageSpec, the method returns false with code left null.
            if (RhinoCode.Languages.QueryLatest(LanguageSpec) is ILanguage lang)
            {
                var t = lang.CreateCode().Text;
                code = new SourceCode(LanguageSpec, n, t, uri);
                return true;
            }

            return false;
        }
    }

    public abstract class ScriptCreateAspect : ScriptCreateAspect<ILibrary>
    {
        protected ScriptCreateAspect(IMessageTipAspect tip, LanguageIdentity identity, ILibrary library, ILibraryPath path, IEnumerable<IScriptTemplate> templates)
            : base(tip, identity, library, path, templates)
        {
            OnNameChanged();
        }

        protected override void OnNameChanged()
        {
            base.OnNameChanged();
            CanCreate = IsExtensionOnly || HasName;
        }
    }

    public abstract class TestCreateAspect : ScriptCreateAspect<IStoredTestsLibrary>
    {
        protected abstract string GetNameErrorMessage();

        protected TestCreateAspect(IMessageTipAspect tip, LanguageIdentity identity, IStoredTestsLibrary library, ILibraryPath path, IEnumerable<IScriptTemplate> templates)
            : base(tip, identity, library, path, templates)
        {
            // Replaces the name set by the generic base with the lowercased default name,
            // formatted by the library's finder.
            m_name = library.Finder.FormatFileName(m_defaultName.ToLower());
            OnNameChanged();
        }

        protected override void OnNameChanged()
        {
            base.OnNameChanged();
            // Both branches use the same m_msgId, so a valid name removes the error pushed by an
            // earlier invalid one.
            var valid = HasName && m_library.Finder.IsTestFileName(m_name);
            if (valid)
                Messages.Pop(m_msgId);
            else
                Messages.Push(new Message(m_msgId, GetNameErrorMessage(), Error));

            CanCreate = valid;
        }
    }
}
