/*
 * Defines the editor commands for console and browser trays, debugger locks, search, examples and
 * the terminal. Most of them subclass a generic base command bound to the editor type and supply
 * only a localized title, description and error text. Tray commands that depend on editor state
 * first let the base do its own binding and availability check. They then subscribe OnModelChanged
 * to one more aspect property and AND that property into CanExecute. The examples filter builds a
 * language menu on every execution, using LanguageFilter to match by language family and major
 * version.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

using ConsoleTray = RhinoCodeEditor.Aspects.ConsoleTray;

using Localization = Rhino.UI.Localization;
using IEditor = RhinoCodeEditor.Aspects.IEditor;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands
{
#region Editor Toolbar

  /// <summary>
  /// Variables tray toggle that is available only when the base allows it and the editor's code
  /// aspect reports it can debug.
  /// </summary>
  [CommandIdentity("editor.toggleVariablesTray", CommandExposure.Public)]
  public class ToggleDebuggerVariablesTrayCommand : ConsoleTrayToggleCommand<IEditor>
  {
    /// <summary>
    /// Passes ConsoleTray.Variables to the base so the shared toggle logic knows which console tray
    /// this command shows or hides.
    /// </summary>
    public ToggleDebuggerVariablesTrayCommand() : base(ConsoleTray.Variables)
    {
      this.Title = Localization.LocalizeString("Toggle Variables Tray", 131);
      this.Description = Localization.LocalizeString("Toggle variables tray", 132);
    }


    /// <summary>
    /// Calls base.Bind first so the base's own wiring is in place before the extra subscription is
    /// added on top of it.
    /// </summary>
    public override void Bind(IEditor editor)
    {
      base.Bind(editor);
      // Re-runs OnModelChanged whenever the CanDebug property of editor.Codes changes, so
      // availability follows the debugging capability of the current code.
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.CanDebug));
    }


    /// <summary>
    /// Recomputes availability each time the bound model or CanDebug changes.
    /// </summary>
    protected override void OnModelChanged()
    {
      base.OnModelChanged();
      // The &= can only narrow what the base decided and never enables a command the base
      // disabled. For example, base true with CanDebug false gives false, and base false with
      // CanDebug true stays false.
      CanExecute &= m_editor.Codes.CanDebug;
    }
  }


  /// <summary>
  /// Watch tray toggle with the same CanDebug gating as the variables tray command.
  /// </summary>
  [CommandIdentity("editor.toggleVariableWatchTray", CommandExposure.Public)]
  public class ToggleDebuggerVariableWatchTrayCommand : ConsoleTrayToggleCommand<IEditor>
  {
    /// <summary>
    /// Selects ConsoleTray.Watch as the tray this instance toggles.
    /// </summary>
    public ToggleDebuggerVariableWatchTrayCommand() : base(ConsoleTray.Watch)
    {
      this.Title = Localization.LocalizeString("Toggle Watch Tray", 133);
      this.Description = Localization.LocalizeString("Toggle watch tray", 135);
    }
    

    /// <summary>
    /// Same order as in the variables tray: base binding first, then the extra CanDebug
    /// subscription.
    /// </summary>
    public override void Bind(IEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.CanDebug));
    }
    

    protected override void OnModelChanged()
    {
      base.OnModelChanged();
      // Combines the base result with CanDebug, so the command is enabled only when both are true.
      CanExecute &= m_editor.Codes.CanDebug;
    }
  }


  /// <summary>
  /// Call stack tray toggle that is also gated on CanDebug.
  /// </summary>
  [CommandIdentity("editor.toggleCallStackTray", CommandExposure.Public)]
  public class ToggleDebuggerCallStackTrayCommand : ConsoleTrayToggleCommand<IEditor>
  {
    /// <summary>
    /// Selects ConsoleTray.CallStack as the toggled tray.
    /// </summary>
    public ToggleDebuggerCallStackTrayCommand() : base(ConsoleTray.CallStack)
    {
      this.Title = Localization.LocalizeString("Toggle Call Stack Tray", 129);
      this.Description = Localization.LocalizeString("Toggle call stack tray", 130);
    }
    

    public override void Bind(IEditor editor)
    {
      base.Bind(editor);
      // Subscribes to CanDebug changes so the enabled state refreshes when debugging becomes
      // possible or impossible.
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.CanDebug));
    }
    

    protected override void OnModelChanged()
    {
      base.OnModelChanged();
      // Narrows the base availability by the debug capability, in the same way as the other
      // debugger trays.
      CanExecute &= m_editor.Codes.CanDebug;
    }
  }


  /// <summary>
  /// Help card tray toggle with no extra binding, so its availability is exactly what the base
  /// computes.
  /// </summary>
  [CommandIdentity("editor.toggleHelpCardTray", CommandExposure.Public)]
  public class ToggleHelpCardTrayCommand : ConsoleTrayToggleCommand<IEditor>
  {
    public ToggleHelpCardTrayCommand() : base(ConsoleTray.HelpCard)
    {
      this.Title = Localization.LocalizeString("Toggle Help Tray", 529);
      this.Description = Localization.LocalizeString("Toggle help tray that shows info on selected help item", 600);
    }
  }

#endregion

#region Debugging Context

  /// <summary>
  /// Subclasses the shared locking-contexts toggle for this editor type and adds only localized
  /// title, description and error text.
  /// </summary>
  [CommandIdentity("editor.toggleShowContextLocks", CommandExposure.Public)]
  public class ToggleLockingContextsCommand : Rhino.Runtime.Code.Editor.Commands.ToggleLockingContextsCommand<IEditor>
  {
    public ToggleLockingContextsCommand()
    {
      this.Title = Localization.LocalizeString("Toggle Follow Locks", 735);
      this.Description = Localization.LocalizeString("Toggle locks that allow following specific runs in debugger", 736);
    }

    /// <summary>
    /// Localized error text returned to the base class through this override.
    /// </summary>
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Lock", 752);
  }
#endregion

#region Search in Editor

  /// <summary>
  /// Previous-match search command whose behaviour comes entirely from the shared base; this class
  /// supplies only the texts.
  /// </summary>
  [CommandIdentity("editor.findPrev", CommandExposure.Public)]
  public class SearchFindPrevMatchCommand : Rhino.Runtime.Code.Editor.Commands.SearchFindPrevMatchCommand<IEditor>
  {
    public SearchFindPrevMatchCommand()
    {
      this.Title = Localization.LocalizeString("Find Previous", 753);
      this.Description = Localization.LocalizeString("Find and focus editor on previous match", 762);
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Finding Previous Search", 763);
  }


  [CommandIdentity("editor.findNext", CommandExposure.Public)]
  public class SearchFindNextMatchCommand : Rhino.Runtime.Code.Editor.Commands.SearchFindNextMatchCommand<IEditor>, IKeyboardCommand
  {
    /// <summary>
    /// Getter-only auto-property set once at construction; through IKeyboardCommand it exposes F3
    /// as the shortcut for find next.
    /// </summary>
    public Keys Shortcut { get; } = Eto.Forms.Keys.F3;
    

    public SearchFindNextMatchCommand()
    {
      this.Title = Localization.LocalizeString("Find Next", 764);
      this.Description = Localization.LocalizeString("Find and focus editor on next match", 765);
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Finding Next Search", 766);
  }


  /// <summary>
  /// Replace-next command that overrides action creation so the created action carries the same
  /// localized label as the command title.
  /// </summary>
  [CommandIdentity("editor.replaceNext", CommandExposure.Public)]
  public class SearchReplaceNextCommand : Rhino.Runtime.Code.Editor.Commands.SearchReplaceNextCommand<IEditor>
  {
    /// <summary>
    /// Field initializers run before the constructor body, so m_action is already set when the
    /// constructor copies it into Title.
    /// </summary>
    protected string m_action = Localization.LocalizeString("Replace Next", 767);


    public SearchReplaceNextCommand()
    {
      this.Title = m_action;
      this.Description = Localization.LocalizeString("Replace next match with given text", 768);
    }


    /// <summary>
    /// Always succeeds: it passes id, before and match through unchanged into the base's nested
    /// Action type, labelled with m_action.
    /// </summary>
    protected override bool TryCreateAction(Guid id, string before, SearchMatch match, out CommandAction action)
    {
      action = new Rhino.Runtime.Code.Editor.Commands.SearchReplaceNextCommand<IEditor>.Action(m_action, this, id, before, match);
      return true;
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Replacing Next", 769);
  }


  /// <summary>
  /// Replace-all counterpart of the replace-next command, working on an array of matches instead of
  /// one.
  /// </summary>
  [CommandIdentity("editor.replaceAll", CommandExposure.Public)]
  public class SearchReplaceAllCommand : Rhino.Runtime.Code.Editor.Commands.SearchReplaceAllCommand<IEditor>
  {
    /// <summary>
    /// Computed before the constructor body runs and used both as Title and as the label of every
    /// action this command creates.
    /// </summary>
    protected string m_action = Localization.LocalizeString("Replace All", 770);


    public SearchReplaceAllCommand()
    {
      this.Title = m_action;
      this.Description = Localization.LocalizeString("Replace all matches with given text", 771);
    }


    /// <summary>
    /// Always returns true and hands the whole matches array to a single base Action, so one action
    /// covers every replacement.
    /// </summary>
    protected override bool TryCreateAction(Guid id, string before, SearchMatch[] matches, out CommandAction action)
    {
      action = new Rhino.Runtime.Code.Editor.Commands.SearchReplaceAllCommand<IEditor>.Action(m_action, this, id, before, matches);
      return true;
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Replacing All", 772);
  }


  /// <summary>
  /// Clears search results through the shared base and supplies only the localized texts.
  /// </summary>
  [CommandIdentity("editor.clearSearch", CommandExposure.Public)]
  public class SearchClearCommand : Rhino.Runtime.Code.Editor.Commands.SearchClearCommand<IEditor>
  {
    public SearchClearCommand()
    {
      this.Title = Localization.LocalizeString("Clear Search", 773);
      this.Description = Localization.LocalizeString("Clear search results", 774);
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Search", 775);
  }


  /// <summary>
  /// Registered with Hidden exposure, unlike the Public search commands around it; it steps to the
  /// previous term in the search panel.
  /// </summary>
  [CommandIdentity("editor.prevSearchTerm", CommandExposure.Hidden)]
  public class SearchPrevTermCommand : Rhino.Runtime.Code.Editor.Commands.SearchPrevTermCommand<IEditor>
  {
    public SearchPrevTermCommand()
    {
      this.Title = Localization.LocalizeString("Choose Previous Search Term", 776);
      this.Description = Localization.LocalizeString("Choose previous search term in search panel", 777);
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Getting Previous Search", 778);
  }


  /// <summary>
  /// Hidden-exposure counterpart that steps to the next search term.
  /// </summary>
  [CommandIdentity("editor.nextSearchTerm", CommandExposure.Hidden)]
  public class SearchNextTermCommand : Rhino.Runtime.Code.Editor.Commands.SearchNextTermCommand<IEditor>
  {
    public SearchNextTermCommand()
    {
      this.Title = Localization.LocalizeString("Choose Next Search Term", 779);
      this.Description = Localization.LocalizeString("Choose next search term in search panel", 780);
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Getting Next Search", 781);
  }


  /// <summary>
  /// Search panel option toggles follow; each one inherits its toggling from a base command and
  /// adds only its texts.
  /// </summary>
  [CommandIdentity("editor.toggleMatchCase", CommandExposure.Public)]
  public class SearchToggleMatchCaseCommand : Rhino.Runtime.Code.Editor.Commands.SearchToggleMatchCaseCommand<IEditor>
  {
    public SearchToggleMatchCaseCommand()
    {
      this.Title = Localization.LocalizeString("Toggle Match Case (Search Panel)", 782);
      this.Description = Localization.LocalizeString("Toggle matching case in search panel", 783);
    }
    

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Match Case", 784);
  }


  [CommandIdentity("editor.toggleWholeWord", CommandExposure.Public)]
  public class SearchToggleWholeCommand : Rhino.Runtime.Code.Editor.Commands.SearchToggleWholeCommand<IEditor>
  {
    public SearchToggleWholeCommand()
    {
      this.Title = Localization.LocalizeString("Toggle Match Whole Word (Search Panel)", 785);
      this.Description = Localization.LocalizeString("Toggle matching whole word in search panel", 786);
    }
    

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Whole Word", 787);
  }


  [CommandIdentity("editor.toggleRegex", CommandExposure.Public)]
  public class SearchToggleRegexCommand : Rhino.Runtime.Code.Editor.Commands.SearchToggleRegexCommand<IEditor>
  {
    public SearchToggleRegexCommand()
    {
      this.Title = Localization.LocalizeString("Toggle Regular Expressions (Search Panel)", 788);
      this.Description = Localization.LocalizeString("Toggle using regular expressions in search panel", 789);
    }
    
    
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Regular Expressions", 790);
  }

#endregion

#region Examples

  /// <summary>
  /// Examples commands follow; this one empties the example search box through the base command.
  /// </summary>
  [CommandIdentity("editor.examplesClearSearch", CommandExposure.Public)]
  public class ExamplesClearSearchCommand : Rhino.Runtime.Code.Editor.Commands.ExamplesClearSearchCommand<IEditor>
  {
    public ExamplesClearSearchCommand()
    {
      this.Title = Localization.LocalizeString("Clear Example Search", 791);
      this.Description = Localization.LocalizeString("Clear example search box and show all example items", 792);
    }
    
    
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Search", 793);
  }


  /// <summary>
  /// Opens the selected example through the base command and supplies texts for errors, progress
  /// and a missing language.
  /// </summary>
  [CommandIdentity("editor.examplesOpenItem", CommandExposure.Public)]
  public class ExamplesOpenItemCommand : Rhino.Runtime.Code.Editor.Commands.ExamplesOpenOneSelectedCommand<IEditor>
  {
    public ExamplesOpenItemCommand()
    {
      this.Title = Localization.LocalizeString("Open Selected Example", 794);
      this.Description = Localization.LocalizeString("Opens selected example in script editor", 795);
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Example", 796);
    /// <summary>
    /// Progress text returned to the base while an example is being fetched.
    /// </summary>
    protected override string GetProgressMessage() => Localization.LocalizeString("Downloading Example", 797);
    /// <summary>
    /// Builds the missing-language message. A LanguageIdentity is shown by its name with major
    /// version, and any other spec falls back to ToString.
    /// </summary>
    protected override string GetMissingLanguageErrorMessage(LanguageSpec spec) =>
      string.Format(Localization.LocalizeString("Missing Language \"{0}\"", 798),
        spec is LanguageIdentity id ? id.GetNameWithMajor() : spec.ToString());
  }
  
  
  /// <summary>
  /// Replaces the base execution with a context menu that lists one filter entry per registered
  /// language, plus a Show All entry.
  /// </summary>
  [CommandIdentity("editor.examplesFilter", CommandExposure.Public)]
  public class ExamplesFilterCommand : Rhino.Runtime.Code.Editor.Commands.ExamplesFilterCommand<IEditor>
  {
    /// <summary>
    /// Language spec used as the examples filter: it matches on language family and, where the
    /// compared spec has a version, on major version.
    /// </summary>
    public class LanguageFilter : LanguageSpec
    {
      /// <summary>
      /// Major version that a matched language must have; versions with Major of zero or less are
      /// accepted regardless of this value.
      /// </summary>
      protected int m_major;


      /// <summary>
      /// The taxon pattern "*.*.{family}" leaves the first two parts as wildcards and fixes only
      /// the family part, while the major version is kept separately.
      /// </summary>
      public LanguageFilter(string family, int major) : base($"*.*.{family}")
      {
        m_major = major;
      }


      /// <inheritdoc />
      public override bool Matches(RegistrySpec other)
      {
        // The base taxon match must pass first; a family mismatch rejects the spec before any
        // version is looked at.
        if (!base.Matches(other)) return false;
        // A matching spec that is not a LanguageSpec carries no version, so it is accepted on the
        // taxon alone.
        if (other is not LanguageSpec spec) return true;
        // A spec with Major of zero or less is treated as unversioned and matches any filter
        // major.
        if (spec.Version.Major <= 0) return true;
        // Otherwise the majors must be equal. With a filter major of 3, a spec with major 2 is
        // rejected, while major 3 or major 0 is accepted.
        return spec.Version.Major == m_major;
      }


      /// <inheritdoc />
      public override bool Equals(RegistrySpec other)
      {
        // Against anything other than a LanguageFilter, equality falls back to the base. Between
        // two filters both taxon and major must agree, so filters for the same family with
        // different majors are not equal.
        if (other is not LanguageFilter filter) return base.Equals(other);
        return Taxon.Equals(filter.Taxon) && m_major == filter.m_major;
      }
    }
    

    public ExamplesFilterCommand()
    {
      this.Title = Localization.LocalizeString("Filter Examples", 799);
      this.Description = Localization.LocalizeString("Filter examples by language", 800);
    }


    /// <summary>
    /// Builds and shows a new menu on each call and returns an already completed task; the actual
    /// filtering happens later, in the menu item callbacks.
    /// </summary>
    public override Task Execute(CancellationToken cancelToken)
    {
      // The current theme may be null, hence the null-conditional calls below; any icon not found
      // stays null and its menu item shows no image.
      var tm = ThemeRegistry.Service.CurrentTheme;
      var current = m_editor.Examples.LanguageFilter;
      // Any filter other than LanguageSpec.Any counts as active; this drives both the highlighted
      // icons and whether Show All is enabled.
      var filtered = current != LanguageSpec.Any;
      var menu = new ContextMenu();
      Eto.Drawing.Icon defaultIcon = null, highlightedIcon = null, deleteIcon = null;

      tm?.TryGetIcon("editor.controls.toggle", out defaultIcon, IconStyle.Default, IconSize.Menu);
      tm?.TryGetIcon("editor.controls.toggle", out highlightedIcon, IconStyle.Highlighted, IconSize.Menu);
      tm?.TryGetIcon("editor.controls.filter.clear", out deleteIcon, IconStyle.Default, IconSize.Menu);
      
      // One menu entry per registered executable language that has a text editor.
      foreach (var entry in RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor())
      {
        // The filter keeps only family and major from the entry, so picking it matches every
        // registered version of that family with the same major.
        var language = new LanguageFilter(entry.Id.Taxon.Family, entry.Id.Version.Major);
        // FilterByLanguage is passed as the callback for this item. The highlighted icon marks
        // entries matched by the current filter only while a filter is active, because Any would
        // otherwise match and highlight every entry.
        var item = new LanguageMenuItem(entry.Id, language, FilterByLanguage)
        {
          Text = entry.Id.GetNameWithMajor(),
          Image = filtered && current.Matches(entry.Id) ? highlightedIcon : defaultIcon
        };
        menu.Items.Add(item);
      }
      
      // Show All is disabled when no filter is active, since there is nothing to clear.
      var clear = new ButtonMenuItem
      {
        Text = Localization.LocalizeString("Show All", 801),
        Enabled = filtered,
      };
      // Resets the filter to LanguageSpec.Any, the same value the clear-filter command uses.
      clear.Click += (s, e) => FilterByLanguage(LanguageSpec.Any);
      clear.Image = deleteIcon;
      menu.Items.Add(clear);
      // Displays the menu; nothing is filtered until an item is clicked.
      menu.Show();
      return Task.CompletedTask;
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Filtering Examples", 802);
  }


  /// <summary>
  /// Shares the filter base class but skips the menu and clears the filter at once on execution.
  /// </summary>
  [CommandIdentity("editor.examplesClearFilter", CommandExposure.Public)]
  public class ExamplesClearFilterCommand : Rhino.Runtime.Code.Editor.Commands.ExamplesFilterCommand<IEditor>
  {
    public ExamplesClearFilterCommand()
    {
      this.Title = Localization.LocalizeString("Show All Examples", 803);
      this.Description = Localization.LocalizeString("Clear examples filter and show examples of all languages", 804);
    }


    public override Task Execute(CancellationToken cancelToken)
    {
      // Setting LanguageSpec.Any removes the language restriction, so examples of every language
      // are shown.
      FilterByLanguage(LanguageSpec.Any);
      return Task.CompletedTask;
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Filtering Examples", 805);
  }
#endregion

#region Editor Terminal

  /// <summary>
  /// Terminal commands follow; this one toggles between line-by-line output capture and the base's
  /// other capture kind.
  /// </summary>
  [CommandIdentity("editor.captureStdoutLineByLine", CommandExposure.Public)]
  public class TerminalToggleCaptureLineByLineCommand : Rhino.Runtime.Code.Editor.Commands.TerminalToggleCaptureLineByLineCommand<IEditor>
  {
    public TerminalToggleCaptureLineByLineCommand()
    {
      this.Title = Localization.LocalizeString("Capture Outputs Line By Line", 688);
      this.Description = Localization.LocalizeString("Enable or disable capturing output on every print statement. This is slower but good for reporting progress in script.", 699);
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Capture Kind", 806);
  }


  [CommandIdentity("editor.copyTerminal", CommandExposure.Public)]
  public class TerminalCopyContentsCommand : Rhino.Runtime.Code.Editor.Commands.TerminalCopyContentsCommand<IEditor>
  {
    public TerminalCopyContentsCommand()
    {
      this.Title = Localization.LocalizeString("Copy to Clipboard", 138);
      this.Description = Localization.LocalizeString("Copy terminal contents to clipboard", 139);
    }


    /// <summary>
    /// The base produces the terminal text and this override writes it to the platform clipboard
    /// through Eto's shared Clipboard instance, replacing its current text.
    /// </summary>
    protected override void CopyToClipboard(string text)
    {
      Clipboard.Instance.Text = text;
    }


    protected override string GetErrorMessage() => Localization.LocalizeString("Error Copying Terminal Contents", 807);
  }


  /// <summary>
  /// Restores the terminal text zoom through the base command and supplies only the texts.
  /// </summary>
  [CommandIdentity("editor.resetTerminalZoom", CommandExposure.Public)]
  public class TerminalResetZoomCommand : Rhino.Runtime.Code.Editor.Commands.TerminalResetZoomCommand<IEditor>
  {
    public TerminalResetZoomCommand()
    {
      this.Title = Localization.LocalizeString("Reset Terminal Zoom", 598);
      this.Description = Localization.LocalizeString("Resets terminal text zoom back to default", 599);
    }
    

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Setting Terminal Zoom", 808);
  }

#endregion

#region Browser Context

  /// <summary>
  /// Project panel toggle that is available only when the base allows it and a project is loaded.
  /// </summary>
  [CommandIdentity("editor.toggleProjectTray", CommandExposure.Public)]
  public class ToggleProjectTrayCommand : BrowserTrayToggleCommand<IMainEditor>
  {
    public ToggleProjectTrayCommand() : base(BrowserTray.Project)
    {
      this.Title = Localization.LocalizeString("Toggle Project Panel", 41);
      this.Description = Localization.LocalizeString("Toggle visibility of project panel", 809);
    }
    

    /// <summary>
    /// Base binding first, then an extra subscription to HasProject on the projects aspect.
    /// </summary>
    public override void Bind(IMainEditor editor)
    {
      base.Bind(editor);
      // Re-evaluates availability whenever a project is opened or closed, as reported by a change
      // to HasProject.
      Bind(OnModelChanged, editor.Projects, nameof(IProjectsAspect.HasProject));
    }

    
    protected override void OnModelChanged()
    {
      base.OnModelChanged();
      // Narrows the base result by HasProject, so the project panel cannot be toggled while no
      // project is loaded.
      CanExecute &= m_editor.Projects.HasProject;
    }
  }
  

  /// <summary>
  /// Explorer panel toggle with no extra condition; its availability comes from the base alone.
  /// </summary>
  [CommandIdentity("editor.toggleExplorerTray", CommandExposure.Public)]
  public class ToggleExplorerTrayCommand : BrowserTrayToggleCommand<IMainEditor>
  {
    public ToggleExplorerTrayCommand() : base(BrowserTray.Explorer)
    {
      this.Title = Localization.LocalizeString("Toggle Explorer Panel", 37);
      this.Description = Localization.LocalizeString("Toggle visibility of explorer panel", 810);
    }
  }


  /// <summary>
  /// Tests panel toggle, likewise relying only on the base for its availability.
  /// </summary>
  [CommandIdentity("editor.toggleTestsTray", CommandExposure.Public)]
  public class ToggleTestsTrayCommand : BrowserTrayToggleCommand<IMainEditor>
  {
    public ToggleTestsTrayCommand() : base(BrowserTray.Tests)
    {
      this.Title = Localization.LocalizeString("Toggle Tests Panel", 811);
      this.Description = Localization.LocalizeString("Toggle visibility of tests panel", 812);
    }
  }
  
#endregion // Browser Context
}
