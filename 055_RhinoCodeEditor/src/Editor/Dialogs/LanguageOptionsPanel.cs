/*
 * Builds the options page for one language family at its major version. The constructor creates
 * nine ThreeWayToggle controls and seeds each from the shared per-language editor options, with
 * defaults from RCE.DefaultOptions. Diagnostics and completion toggles are disabled when the
 * registered language lacks those capabilities. For Python with an environ, the constructor also
 * shows a search-path list filled from the editor configs. UpdateOptions reads every toggle back
 * into a new LanguageOptions and stores it, then pushes the Python search paths to each matching
 * environ and to the configs. ResetOptions passes null to every toggle but leaves the search-path
 * list untouched.
 */
using UITheme = RhinoCodeEditor.UI.Theme;
using Localize = Rhino.UI.Localization;
using LOC = Rhino.UI.LOC;

namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Represents a panel that displays and manages 3-way toggles for language editing.
/// </summary>
class LanguageOptionsPanel : EditorPanel
{
    /// <summary>
    /// Represents a panel in the editor that displays the module search paths.
    /// </summary>
    public sealed class ModuleSearchPaths : PathListBox
    {
        public ModuleSearchPaths() : base(Localize.LocalizeString("Module Search Paths", 374)) { }
    }

    /// <summary>
    /// Created for every language, not only Python, because UpdateStyle always restyles it even
    /// when it never enters the layout.
    /// </summary>
    protected ModuleSearchPaths m_searchPaths = new();

    /// <summary>
    /// Represents a panel that displays and manages 3-way toggles for language editing.
    /// </summary>
    public LanguageOptionsPanel(TipCard tipCard, LanguageIdentity identity)
    {
        // Use major version for navigation & settings
        LanguageSpec = identity.LanguageFamilyMajorSpec;

        // Create toggles
        m_whiteSpaces = new(tipCard
            , Localize.LocalizeString("Show White Spaces", 328)
            , LOC.STR("When checked, editor shows white space characters like space or tabs with special markers. This makes it easy to see where tabs or spaces are in script"));
        // The stored flag is WhiteSpaceIndent, but this toggle is labelled as using tabs, so its
        // value is negated when loaded and when saved.
        m_whiteSpaceIndent = new(tipCard
            , Localize.LocalizeString("Use Tab Indents", 681)
            , LOC.STR("When checked, new files use tab indentation instead of spaces"));
        m_indentationGuides = new(tipCard
            , Localize.LocalizeString("Show Indentation Guides", 686)
            , LOC.STR("When checked, editor shows vertical guides separating indentation levels"));
        m_minimap = new(tipCard
            , Localize.LocalizeString("Show Minimap", 330)
            , LOC.STR("When checked, editor shows minimap on the right side of editor. Minimap is a larger scrollbar with script preview"));
        m_diagnostics = new(tipCard
            , Localize.LocalizeString("Diagnostics (Linting)", 332)
            , LOC.STR("When enabled, editor highlights info, warning, and errors in your script as you type. Problems panel also lists these messages"));
        m_completion = new(tipCard
            , Localize.LocalizeString("Autocomplete", 334)
            , LOC.STR("When enabled, editor shows auto-completion pop-up as you type"));
        m_wordBasedCompletion = new(tipCard
            , Localize.LocalizeString("Word-based Autocomplete", 637)
            , LOC.STR("When enabled, editor lists words used in the script in auto-completion pop-up"));
        m_nestedCompletion = new(tipCard
            , Localize.LocalizeString("Autocomplete in Function Help", 639)
            , LOC.STR("When enabled, editor pops open auto-completion window as you are typing arguments in a function call"));
        m_snippetCompletion = new(tipCard
            , Localize.LocalizeString("Snippets in Autocomplete", 722)
            , LOC.STR("When enabled, editor includes snippets in auto-completion. Snippets help creating commonly used constructs like loops easier"));

        // Get language
        var registration = RhinoCode.Languages.QueryRegistered().QueryLatest(identity);

        // Get language specific options
        var options = RCE.SharedOptions.GetLanguageOptions(identity);
        // These are the saved per-language values that the toggles start from; the defaults
        // assigned alongside come separately from RCE.DefaultOptions.
        var editorOptions = options.EditorOptions;

        // Default toggle selections, reverse for indents since its UseTab
        m_whiteSpaces.DefaultValue = RCE.DefaultOptions.EditorOptions.WhiteSpaces;
        m_whiteSpaces.Set(editorOptions.WhiteSpaces);

        m_whiteSpaceIndent.DefaultValue = !RCE.DefaultOptions.EditorOptions.WhiteSpaceIndent;
        // With a stored WhiteSpaceIndent of true, the toggle shows false ("no tabs").
        // UpdateOptions negates it back to true, so the round trip keeps the saved value.
        m_whiteSpaceIndent.Set(!editorOptions.WhiteSpaceIndent);

        m_indentationGuides.DefaultValue = RCE.DefaultOptions.EditorOptions.IndentationGuides;
        m_indentationGuides.Set(editorOptions.IndentationGuides);

        m_minimap.DefaultValue = RCE.DefaultOptions.EditorOptions.MiniMap;
        m_minimap.Set(editorOptions.MiniMap);

        // Language support (diagnostics & auto completion)
        if (registration.Capabilities.Support.CanDiagnose)
        {
            // When the language cannot diagnose, this branch is skipped and the toggle is only
            // disabled. UpdateOptions still reads its Get() value into the saved options.
            m_diagnostics.DefaultValue = RCE.DefaultOptions.EditorOptions.Diagnostics;
            m_diagnostics.Set(editorOptions.Diagnostics);
        }
        else m_diagnostics.Enabled = false;

        // C# takes this branch even when its registration reports no completion support, so its
        // four completion toggles stay enabled.
        if (LanguageSpec.CSharp.Matches(LanguageSpec) || registration.Capabilities.Support.CanComplete)
        {
            m_completion.DefaultValue = RCE.DefaultOptions.EditorOptions.Completion;
            m_completion.Set(editorOptions.Completion);

            m_wordBasedCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.WordBased;
            m_wordBasedCompletion.Set(editorOptions.CompleteOptions.WordBased);

            m_nestedCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.Nested;
            m_nestedCompletion.Set(editorOptions.CompleteOptions.Nested);

            m_snippetCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.Snippets;
            m_snippetCompletion.Set(editorOptions.CompleteOptions.Snippets);
        }
        else
        {
            // All four completion toggles are disabled together, because the word-based, nested
            // and snippet options refine the main autocomplete setting.
            m_completion.Enabled = false;
            m_wordBasedCompletion.Enabled = false;
            m_nestedCompletion.Enabled = false;
            m_snippetCompletion.Enabled = false;
        }

        // Row order matters: the two group boxes go at indices 0 and 1, the spacer at 2 and the
        // null row at 3, which the Python branch replaces by index.
        var mainLayout = new TableLayout { Style = "dialogs.tableLayout" };
        mainLayout.Rows.Add(new GroupBox
        {
            Text = Localize.LocalizeString("Source Editor Options", 503),
            Content = new TableLayout
            {
                Style = "dialogs.tableContent",
                Rows =
                {
                    m_whiteSpaces,
                    m_whiteSpaceIndent,
                    m_indentationGuides,
                    m_minimap,
                }
            }
        });
        mainLayout.Rows.Add(new GroupBox
        {
            Text = Localize.LocalizeString("Language Support Options", 504),
            Content = new TableLayout
            {
                Style = "dialogs.tableContent",
                Rows =
                {
                    m_diagnostics,
                    m_completion,
                    m_wordBasedCompletion,
                    m_nestedCompletion,
                    m_snippetCompletion,
                }
            }
        });

        mainLayout.Rows.Add(new Panel { Height = UITheme.LayoutSpacing });
        // A null row in the TableLayout serves as filler below the groups. For Python it is the
        // row swapped out for the search-path list.
        mainLayout.Rows.Add(null);

        // Add module search paths for Python
        // NOTE: for now Python is the only available language that support this
        if (registration.Capabilities.HasEnviron && LanguageSpec.Python.Matches(LanguageSpec))
        {
            // Index 3 is the null filler row added just above; changing the rows added before it
            // would make this remove the wrong row.
            mainLayout.Rows.RemoveAt(3);
            mainLayout.Rows.Insert(3, m_searchPaths);

            var result = new List<Uri>();
            // Each configured entry carries its source language. Entries whose spec does not match
            // this panel's spec are skipped, and paths that ToUri cannot convert (it returns null)
            // are dropped silently.
            var paths = CodeEditor.Configs.GetSearchPaths(LanguageSpec);
            foreach (var p in paths)
            {
                if (!LanguageSpec.Matches(p.Source.LanguageSpec)) continue;
                var uri = p.Path.ToUri();
                if (uri != null) result.Add(uri);
            }
            m_searchPaths.SetSearchPaths(result);
        }

        Content = mainLayout;
    }

    /// <summary>
    /// Gets the language spec of the panel.
    /// </summary>
    public LanguageSpec LanguageSpec { get; }

    #region Settings

    /// <summary>
    /// Updates the style of the options.
    /// </summary>
    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        // The search-path list is restyled for every language, including those whose layout does
        // not show it.
        m_searchPaths.UpdateStyle(rce);
    }

    /// <summary>
    /// Updates the options for the language.
    /// </summary>
    public void UpdateOptions()
    {
        // A fresh LanguageOptions is built from the toggle states alone, so every editor option is
        // written, not only the ones changed in the panel.
        var langOptions = new LanguageOptions(LanguageSpec);
        langOptions.EditorOptions = new()
        {
            WhiteSpaces = m_whiteSpaces.Get(),
            WhiteSpaceIndent = !m_whiteSpaceIndent.Get(),
            IndentationGuides = m_indentationGuides.Get(),
            MiniMap = m_minimap.Get(),
            Diagnostics = m_diagnostics.Get(),
            Completion = m_completion.Get(),
            CompleteOptions = new()
            {
                WordBased = m_wordBasedCompletion.Get(),
                Nested = m_nestedCompletion.Get(),
                Snippets = m_snippetCompletion.Get(),
            },
        };
        RCE.SharedOptions.SetLanguageOptions(langOptions);

        // Update search paths - currently Python only
        if (LanguageSpec.Python.Matches(LanguageSpec))
        {
            // The list holds Uris; converting them back with ToPath gives the form that the
            // environs and configs take.
            var paths = m_searchPaths.GetSearchPaths()
                .Select(u => u.ToPath())
                .ToArray();
            // Only registered languages that match this spec and expose an IEnviron are updated.
            // The same path array goes to each of them.
            foreach (var language in RhinoCode.Languages.WherePasses(LanguageSpec).Where(l => l.Environs is IEnviron))
            {
                try
                {
                    language.Environs!.SetSearchPaths(paths);
                    // The configs are written once per matching language with identical paths. The
                    // write sits after the environ call in the same try, so an environ that throws
                    // also skips this write for that iteration.
                    CodeEditor.Configs.SetSearchPaths(LanguageSpec, paths);
                }
                catch (Exception e)
                {
                    // Failures are logged and the loop continues, so one failing language does not
                    // block the others.
                    RhinoCode.Logger.Error($"Error setting search paths on {language} | {e}");
                }
            }
        }
    }

    /// <summary>
    /// Resets the options to their default values.
    /// </summary>
    public void ResetOptions()
    {
        // Null is passed to each toggle's Set. The search-path list is not reset here.
        m_whiteSpaces.Set(null);
        m_whiteSpaceIndent.Set(null);
        m_indentationGuides.Set(null);
        m_minimap.Set(null);
        m_diagnostics.Set(null);
        m_completion.Set(null);
        m_wordBasedCompletion.Set(null);
        m_nestedCompletion.Set(null);
        m_snippetCompletion.Set(null);
    }

    #endregion

    #region Controls

    /// <summary>
    /// All toggles are assigned in the constructor before any method reads them. Each is added to
    /// the layout exactly once, in the group that matches its purpose.
    /// </summary>
    protected ThreeWayToggle m_whiteSpaces;
    protected ThreeWayToggle m_whiteSpaceIndent;
    protected ThreeWayToggle m_indentationGuides;
    protected ThreeWayToggle m_minimap;
    protected ThreeWayToggle m_diagnostics;
    protected ThreeWayToggle m_completion;
    protected ThreeWayToggle m_wordBasedCompletion;
    protected ThreeWayToggle m_nestedCompletion;
    protected ThreeWayToggle m_snippetCompletion;

    #endregion
}
