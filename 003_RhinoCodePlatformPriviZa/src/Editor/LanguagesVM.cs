/*
 * Turns language specs into display names and a fixed order for the editor.
 * GetLanguageNameWithMaybeMajor names a spec, and GetLanguageLoadReportMessage uses it to build a
 * localized loading message. The nested Comparer holds the order, which OptionsVM also uses to
 * sort its option groups.
 */
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.GH;
using RhinoCodeEditor.Extensions;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// View model for languages.
/// </summary>
public class LanguagesVM : MainLanguagesVM
{
    protected static readonly string s_loadingFormat =
        Rhino.UI.Localization.LocalizeString("Loading {0}", 5);

    public static string GetLanguageLoadReportMessage(LanguageLoadProgressReport report)
    {
        // A finished report gives an empty string instead of a loading message.
        if (report.IsComplete)
            return string.Empty;
        string name = GetLanguageNameWithMaybeMajor(report.LanguageSpec);
        return string.Format(s_loadingFormat, name);
    }

    public static string GetLanguageNameWithMaybeMajor(LanguageSpec spec)
    {
        // Registered identities keep their own name. Only those matching the Python spec use
        // GetNameWithMajor; the rest use their plain Name.
        if (spec is LanguageIdentity reg)
        {
            if (LanguageSpec.Python.Matches(reg))
                return reg.GetNameWithMajor();
            return reg.Name;
        }

        // Any other spec is named by its family. Python names depend on the major version: 3 gives
        // "Python 3", 2 gives "IronPython 2", and any other major gives "Python". An unknown
        // family falls back to the spec's ToString.
        return spec.Taxon.Family switch
        {
            "python" => spec.Version.Major switch
            {
                3 => "Python 3",
                2 => "IronPython 2",
                _ => "Python",
            },
            "csharp" => "C#",
            "grasshopper" => $"Grasshopper {spec.Version.Major}",
            "markdown" => "Markdown",
            "text" => "Text",
            "json" => "JSON",
            "yaml" => "Yaml",
            "xml" => "Xml",
            "ini" => "Ini",
            "gitdotfile" => "Git Files",
            _ => spec.ToString(),
        };
    }

    public class Comparer : LanguageComparer
    {
        /// <summary>
        /// The base comparer gets this list, which runs from Python 3 first to plain text last.
        /// </summary>
        public Comparer() : base(new LanguageSpec[]
        {
    LanguageSpec.Python3,
    LanguageSpec.Python2,
    LanguageSpec.CSharp,
    ScriptSpecs.Grasshopper1,
    ScriptSpecs.Grasshopper2,
    LanguageSpec.JSON,
    LanguageSpec.Yaml,
    LanguageSpec.Xml,
    LanguageSpec.Ini,
    LanguageSpec.GitDotFile,
    LanguageSpec.Markdown,
    LanguageSpec.PlainText,
        })
        { }
    }

    public LanguagesVM(LaunchConfigs configs) : base(configs)
    {
    }

    public override IComparer<LanguageSpec> GetLanguageComparer()
    {
        return new Comparer();
    }

    public override string GetLanguageName(LanguageSpec spec)
    {
        return GetLanguageNameWithMaybeMajor(spec);
    }
}
