/*
 * Builds a per-language options panel of three-way toggles and, for Python languages that have an
 * environment, a module search path list. The constructor loads each toggle with a default from
 * RCE.DefaultOptions and a current value from RCE.SharedOptions. It disables toggles for features
 * the newest registered language version cannot support. UpdateOptions reads the toggles back into
 * a new LanguageOptions, stores it in the shared options and pushes search paths to each matching
 * Python environment. ResetOptions only changes the toggles, so UpdateOptions must follow for a
 * reset to be stored. PathListItem wraps a Uri as a list entry.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Editor;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class LanguageOptionsPanel : BasePanel
{
  /// <summary>
  /// The null! initializers only satisfy nullability checks; the constructor assigns every toggle
  /// before any other member can read it.
  /// </summary>
  protected ThreeWayToggle m_whiteSpaces = null!;
  protected ThreeWayToggle m_whiteSpaceIndent = null!;
  protected ThreeWayToggle m_indentationGuides = null!;
  protected ThreeWayToggle m_minimap = null!;
  protected ThreeWayToggle m_diagnostics = null!;
  protected ThreeWayToggle m_completion = null!;
  protected ThreeWayToggle m_wordBasedCompletion = null!;
  protected ThreeWayToggle m_nestedCompletion = null!;
  protected ThreeWayToggle m_snippetCompletion = null!;

  /// <summary>
  /// Taken from identity.LanguageFamilyMajorSpec; UpdateOptions builds its LanguageOptions from
  /// this spec and uses it to choose the Python search path logic, rather than using the exact
  /// identity.
  /// </summary>
  public LanguageSpec LanguageSpec { get; }

  /// <summary>
  /// Created for every language but only placed in the layout for Python with an environment; in
  /// every other case it is still theme-bound but never shown.
  /// </summary>
  protected ModuleSearchPaths m_searchPaths = new();
  
  public LanguageOptionsPanel(TipCard tipCard, LanguageIdentity identity)
  {
    LanguageSpec = identity.LanguageFamilyMajorSpec;
    // Each toggle gets the shared tip card plus a localized label and description, then binds its
    // theme to this panel's Theme so all of them restyle together.
    m_whiteSpaces = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Show White Spaces", 328),
      Rhino.UI.Localization.LocalizeString("When checked, editor shows white space characters like space or tabs with special markers. This makes it easy to see where tabs or spaces are in script", 890)
      );
    m_whiteSpaces.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_whiteSpaceIndent = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Use Tab Indents", 681),
      Rhino.UI.Localization.LocalizeString("When checked, new files use tab indentation instead of spaces", 891)
      );
    m_whiteSpaceIndent.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_indentationGuides = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Show Indentation Guides", 686),
      Rhino.UI.Localization.LocalizeString("When checked, editor shows vertical guides separating indentation levels", 892)
      );
    m_indentationGuides.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_minimap = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Show Minimap", 330),
      Rhino.UI.Localization.LocalizeString("When checked, editor shows minimap on the right side of editor. Minimap is a larger scrollbar with script preview", 893)
      );
    m_minimap.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_diagnostics = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Diagnostics (Linting)", 332),
      Rhino.UI.Localization.LocalizeString("When enabled, editor highlights info, warning, and errors in your script as you type. Problems panel also lists these messages", 894)
      );
    m_diagnostics.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_completion = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Autocomplete", 334),
      Rhino.UI.Localization.LocalizeString("When enabled, editor shows auto-completion pop-up as you type", 895)
      );
    m_completion.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_wordBasedCompletion = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Word-based Autocomplete", 637),
      Rhino.UI.Localization.LocalizeString("When enabled, editor lists words used in the script in auto-completion pop-up", 896)
      );
    m_wordBasedCompletion.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_nestedCompletion = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Autocomplete in Function Help", 639),
      Rhino.UI.Localization.LocalizeString("When enabled, editor pops open auto-completion window as you are typing arguments in a function call", 897)
      );
    m_nestedCompletion.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    m_snippetCompletion = new ThreeWayToggle(
      tipCard,
      Rhino.UI.Localization.LocalizeString("Snippets in Autocomplete", 722),
      Rhino.UI.Localization.LocalizeString("When enabled, editor includes snippets in auto-completion. Snippets help creating commonly used constructs like loops easier", 898)
      );
    m_snippetCompletion.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);


    // Capabilities of the newest registered version matching the identity decide which language
    // support toggles are enabled below; vm holds the saved editor options for this language.
    var registered = RhinoCode.Languages.QueryRegistered().QueryLatest(identity);
    var vm = RCE.SharedOptions.GetLanguageOptions(identity).EditorOptions;

    m_whiteSpaces.DefaultValue = RCE.DefaultOptions.EditorOptions.WhiteSpaces;
    m_whiteSpaces.Set(vm.WhiteSpaces);
    // The toggle reads as Use Tab Indents while the option stores the opposite, so both the
    // default and the current value are negated here and again in UpdateOptions: a stored
    // WhiteSpaceIndent of true shows as unchecked and is saved back as true.
    m_whiteSpaceIndent.DefaultValue = !RCE.DefaultOptions.EditorOptions.WhiteSpaceIndent;
    m_whiteSpaceIndent.Set(!vm.WhiteSpaceIndent);
    m_indentationGuides.DefaultValue = RCE.DefaultOptions.EditorOptions.IndentationGuides;
    m_indentationGuides.Set(vm.IndentationGuides);
    m_minimap.DefaultValue = RCE.DefaultOptions.EditorOptions.MiniMap;
    m_minimap.Set(vm.MiniMap);

    // Languages that cannot diagnose get a disabled toggle, and no default or current value is
    // loaded into it.
    if (registered.Capabilities.Support.CanDiagnose)
    {
      m_diagnostics.DefaultValue = RCE.DefaultOptions.EditorOptions.Diagnostics;
      m_diagnostics.Set(vm.Diagnostics);
    }
    else m_diagnostics.Enabled = false;
    // C# gets completion even when CanComplete is false; all four completion toggles share this
    // one condition.
    if (LanguageSpec.CSharp.Matches(LanguageSpec) || registered.Capabilities.Support.CanComplete)
    {
      m_completion.DefaultValue = RCE.DefaultOptions.EditorOptions.Completion;
      m_completion.Set(vm.Completion);
      m_wordBasedCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.WordBased;
      m_wordBasedCompletion.Set(vm.CompleteOptions.WordBased);
      m_nestedCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.Nested;
      m_nestedCompletion.Set(vm.CompleteOptions.Nested);
      m_snippetCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.Snippets;
      m_snippetCompletion.Set(vm.CompleteOptions.Snippets);
    }
    else
    {
      m_completion.Enabled = false;
      m_wordBasedCompletion.Enabled = false;
      m_nestedCompletion.Enabled = false;
      m_snippetCompletion.Enabled = false;
    }

    // Rows are index 0 and 1 for the two groups, 2 for the spacer panel and 3 for the trailing
    // null row; the Python branch below relies on this order.
    var layout = new TableLayout
    {
      Style = "dialogs.tableLayout",
      Rows =
      {
        new GroupBox
        {
          Text = Rhino.UI.Localization.LocalizeString("Source Editor Options", 503),
          Content = new TableLayout
          {
            Style = "dialogs.tableContent",
            Rows = {
              m_whiteSpaces,
              m_whiteSpaceIndent,
              m_indentationGuides,
              m_minimap,
            }
          }
        },
        new GroupBox
        {
          Text = Rhino.UI.Localization.LocalizeString("Language Support Options", 504),
          Content = new TableLayout
          {
            Style = "dialogs.tableContent",
            Rows = {
              m_diagnostics,
              m_completion,
              m_wordBasedCompletion,
              m_nestedCompletion,
              m_snippetCompletion,
            }
          }
        },
        new Panel { Height = Theme.LayoutSpacing },
        null,
      }
    };

    if (registered.Capabilities.HasEnviron && LanguageSpec.Python.Matches(LanguageSpec))
    {
      // Replaces the trailing null row at index 3 with the search path list, so the list sits
      // below the spacer.
      layout.Rows.RemoveAt(3);
      layout.Rows.Insert(3, m_searchPaths);
      var paths = new List<Uri>();
      foreach (var p in CodeEditor.Configs.GetSearchPaths(LanguageSpec))
      {
        // Paths whose source language does not match this spec are left out, and paths whose ToUri
        // returns null are skipped.
        if (LanguageSpec.Matches(p.Source.LanguageSpec))
        {
           var path = p.Path.ToUri();
           if (path is not null) paths.Add(path);
        }
      }
      m_searchPaths.SetSearchPaths(paths);
    }

    m_searchPaths.ThemeBinding.Bind<LanguageOptionsPanel>(this, c => c.Theme);
    Content = layout;
  }

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();
    // Applied after the base handler, so this color stays in place even if the base also sets a
    // background.
    BackgroundColor = Theme.FieldColor;
  }

  public void UpdateOptions()
  {
    // A fresh LanguageOptions is built, and only its EditorOptions is filled from the toggles
    // before it is passed to SetLanguageOptions.
    var source = new LanguageOptions(LanguageSpec); ;
    // Disabled toggles are still read here, so whatever their Get returns is saved as well.
    var editorOptions = new EditorOptions
    {
      WhiteSpaces = m_whiteSpaces.Get(),
      WhiteSpaceIndent = !m_whiteSpaceIndent.Get(),
      IndentationGuides = m_indentationGuides.Get(),
      MiniMap = m_minimap.Get(),
      Diagnostics = m_diagnostics.Get(),
      Completion = m_completion.Get(),
      CompleteOptions = new CompleteOptions
      {
        WordBased = m_wordBasedCompletion.Get(),
        Nested = m_nestedCompletion.Get(),
        Snippets = m_snippetCompletion.Get(),
      }
    };

    source.EditorOptions = editorOptions;
    var options = source;

    RCE.SharedOptions.SetLanguageOptions(options);
 
    // Search paths are only pushed for Python; each Uri from the list is turned back into a path
    // with ToPath.
    if (LanguageSpec.Python.Matches(LanguageSpec))
    {
      var paths = m_searchPaths.GetSearchPaths().Select(u => u.ToPath()).ToArray();
      // Each language that passes the spec and has non-null Environs gets the same paths.
      // CodeEditor.Configs is written inside the loop, so it is saved once per such language and
      // not at all when none has environments. A failure for one language is logged, and the loop
      // continues with the next.
      foreach (var language in RhinoCode.Languages.WherePasses(LanguageSpec).Where(l => l.Environs is not null))
      {
        try
        {
          language.Environs!.SetSearchPaths(paths);
          CodeEditor.Configs.SetSearchPaths(LanguageSpec, paths);
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error setting search paths on {language} | {ex}");
        }
      }
    }
  }
  
  public void ResetOptions()
  {
    // Calls the parameterless Set on all nine toggles; nothing reaches the shared options until
    // UpdateOptions runs.
    m_whiteSpaces.Set();
    m_whiteSpaceIndent.Set();
    m_indentationGuides.Set();
    m_minimap.Set();
    m_diagnostics.Set();
    m_completion.Set();
    m_wordBasedCompletion.Set();
    m_nestedCompletion.Set();
    m_snippetCompletion.Set();
  }

  public class ModuleSearchPaths : PathListBox
  {
    /// <summary>
    /// Only supplies the localized title to PathListBox.
    /// </summary>
    public ModuleSearchPaths() : base(Rhino.UI.Localization.LocalizeString("Module Search Paths", 374))
    {
    }
  }
}

public class PathListItem : IListItem
{
  /// <summary>
  /// Text shows the Uri as a path and ignores assignments, so edits made through Text leave Path
  /// unchanged.
  /// </summary>
  public string Text
  {
    get => Path.ToPath();
    set { }
  }

  /// <summary>
  /// Key uses the Uri's string form, while Text uses its path form.
  /// </summary>
  public string Key => Path.ToString();
  public Uri Path { get; }

  public PathListItem(Uri path)
  {
    Path = path;
  }
}
