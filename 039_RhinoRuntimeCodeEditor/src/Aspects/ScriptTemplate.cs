/*
 * Defines script templates that produce a new code document for a target Uri in a fixed language.
 * The abstract base holds the language and a notifying name, and Matches checks that a Uri's
 * language matches the template's. SourceTemplateByExt picks template text by the Uri's extension
 * and fails when none is registered. SourceTemplate always succeeds with its single text.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class ScriptTemplate : Binder, IScriptTemplate
{
    #region IScriptTemplate

    public string Name
    {
        get => m_name;
        protected set
        {
            var name = value ?? string.Empty;
            if (m_name != name)
            {
                m_name = name;
                OnPropertyChanged(nameof(Name));
            }
        }
    }

    #endregion // IScriptTemplate

    protected readonly LanguageSpec m_spec;

    protected string m_name = string.Empty;

    protected ScriptTemplate(LanguageSpec spec)
    {
        m_spec = spec;
    }

    protected ScriptTemplate(LanguageSpec spec, string name)
    {
        m_spec = spec;
        Name = name;
    }


    #region IScriptTemplate

    public abstract bool TryGetScript(Uri? uri, out ICode? code);

    /// <summary>Whether the file at <paramref name="uri"/> is of this template's language.</summary>
    public bool Matches(Uri? uri) => uri is not null && RhinoCode.Languages.TrySpecify(uri, out var spec) && m_spec.Matches(spec);

    #endregion //IScriptTemplate
}

public class SourceTemplateByExt : ScriptTemplate
{
    /// <summary>
    /// Maps an extension, in whatever form GetExtension returns, to template text; keys must use
    /// that same form for lookups to hit.
    /// </summary>
    protected readonly Dictionary<string, string> m_textByExt = new();

    protected SourceTemplateByExt() : base(LanguageSpec.Any)
    { }

    public SourceTemplateByExt(LanguageSpec spec, string name)
        : base(spec, name)
    { }

    public SourceTemplateByExt(LanguageSpec spec, string name, string extension, string text)
        : base(spec, name)
    {
        AddTemplate(extension, text);
    }

    #region ScriptTemplate

    public override bool TryGetScript(Uri? uri, out ICode? code)
    {
        code = null;

        // When no text is registered for this extension, code stays null and false is returned.
        var ext = uri.GetExtension();

        if (m_textByExt.TryGetValue(ext, out var text))
        {
            code = new SourceCode(m_spec, m_name, text, uri);
            return true;
        }
        return false;
    }

    #endregion // ScriptTemplate

    #region Editing

    public void AddTemplate(string extension, string text)
    {
        // Dictionary.Add throws if the extension is already registered.
        m_textByExt.Add(extension, text);
    }

    #endregion // Editing
}

public class SourceTemplate : ScriptTemplate
{
    protected readonly string m_text = string.Empty;

    protected SourceTemplate() : base(LanguageSpec.Any)
    { }

    public SourceTemplate(LanguageSpec spec, string name, string text)
        : base(spec, name)
    {
        m_text = text;
    }

    /// <summary>
    /// Uses the protected constructor, so the template has language Any and empty text.
    /// </summary>
    public static SourceTemplate Empty(string name)
        => new() { Name = name };

    #region ScriptTemplate

    public override bool TryGetScript(Uri? uri, out ICode? code)
    {
        // Never fails; the same text is used for any Uri, including null.
        code = new SourceCode(m_spec, m_name, m_text, uri);
        return true;
    }

    #endregion // ScriptTemplate
}
