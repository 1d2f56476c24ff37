/*
 * Editor commands for the help panel and the tip-dot option, each a thin subclass of a shared
 * command base. Constructors set localized title and description text, and every class overrides
 * GetErrorMessage with the text the base shows on failure. The tip-dots toggle reads the
 * ShowTipDots general option and listens for changes to it after binding. The legacy-libraries
 * toggle fills its title with the previous host major version at bind time, and the
 * open-in-browser command strips the query from a help item's address before opening it. The
 * remaining classes only relabel behavior inherited from their bases.
 */
using System;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to toggle showing tip dots in editor controls and dialogs
  // </summary>
  [CommandIdentity("editor.toggleTipDots")]
  public class HelpToggleTipDotsCommand<TEditor> : ToggleGeneralOptionCommand<TEditor> where TEditor : IEditor
  {
    public HelpToggleTipDotsCommand()
    : base(false)
    {
      Title = Localization.LocalizeString("Toggle Tip Dots", 709);
      Description = Localization.LocalizeString("Toggle showing tip dots in editor controls and dialogs", 710);
    }

    /// <summary>
    /// base.Bind(editor) runs first, and the second overload then ties OnModelChanged to the
    /// general options aspect. The property is keyed by nameof, which yields just the string
    /// ShowTipDots, so the toggle is notified whenever that option changes from anywhere else.
    /// </summary>
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      base.Bind(OnModelChanged,
        editor.Options.GeneralOptionsAspect,
        nameof(editor.Options.GeneralOptionsAspect.ShowTipDots));
    }

    /// <summary>
    /// The option aspect handed to the base for this toggle; GetMode below reads the current
    /// boolean from the same general options aspect.
    /// </summary>
    protected override IToggle3WayAspect GetOption() =>
      m_editor.Options.GeneralOptionsAspect.ShowTipDotsAspect;

    protected override bool GetMode() =>
      m_editor.Options.GeneralOptionsAspect.ShowTipDots;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Tip Dots", 711);
  }

  // <summary>
  // Command to toggle match case
  // </summary>
  [CommandIdentity("editor.toggleHelpMatchCase")]
  public class HelpToggleMatchCaseCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpToggleMatchCaseCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// The match case, whole word and regex toggles inherit all their behavior and differ only in
    /// their labels and error text.
    /// </summary>
    public HelpToggleMatchCaseCommand()
    {
      Title = Localization.LocalizeString("Toggle Match Case (Help Panel)", 712);
      Description = Localization.LocalizeString("Toggle matching case in help panel", 713);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Match Case", 784);
  }

  // <summary>
  // Command to toggle whole word
  // </summary>
  [CommandIdentity("editor.toggleHelpWholeWord")]
  public class HelpToggleWholeWordCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpToggleWholeWordCommand<TEditor> where TEditor : IEditor
  {
    public HelpToggleWholeWordCommand()
    {
      Title = Localization.LocalizeString("Toggle Match Whole Word (Help Panel)", 714);
      Description = Localization.LocalizeString("Toggle matching whole word in help panel", 715);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Whole Word", 787);
  }

  // <summary>
  // Command to toggle regular expressions
  // </summary>
  [CommandIdentity("editor.toggleHelpRegex")]
  public class HelpToggleRegexCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpToggleRegexCommand<TEditor> where TEditor : IEditor
  {
    public HelpToggleRegexCommand()
    {
      Title = Localization.LocalizeString("Toggle Regular Expressions (Help Panel)", 716);
      Description = Localization.LocalizeString("Toggle using regular expressions in help panel", 717);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Regular Expressions", 790);
  }

  // <summary>
  // Command to toggle showing legacy libraries in editor help
  // </summary>
  [CommandIdentity("editor.toggleLegacyHelp")]
  public class HelpToggleLegacyLibrariesCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpToggleLegacyLibrariesCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// base(false) passes the same constant flag to the shared base constructor that the tip-dots
    /// toggle passes.
    /// </summary>
    public HelpToggleLegacyLibrariesCommand()
    : base(false)
    {
      Title = Localization.LocalizeString("Toggle Rhino {0} Libraries in Help", 718);
      Description = Localization.LocalizeString("Show older versions of Rhino and Grasshopper libraries in help panel", 719);
    }

    /// <summary>
    /// Title still holds the localized text with its {0} placeholder when Bind runs, and
    /// string.Format fills it with one less than the host's major version. A host at major version
    /// 8 yields 7, so the English title reads Toggle Rhino 7 Libraries in Help.
    /// </summary>
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      int version = editor.Configs.EditorHost.Version.Major - 1;
      Title = string.Format(Title, version);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Legacy Help", 720);
  }

  // <summary>
  // Command to choose previous search term
  // </summary>
  [CommandIdentity("editor.prevSearchTerm", CommandExposure.Public)]
  public class HelpPrevTermCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpPrevTermCommand<TEditor> where TEditor : IEditor
  {
    public HelpPrevTermCommand()
    {
      Title = Localization.LocalizeString("Choose Previous Search Term", 776);
      Description = Localization.LocalizeString("Choose previous search term in help panel", 777);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Getting Previous Search", 778);
  }

  // <summary>
  // Command to choose next search term
  // </summary>
  [CommandIdentity("editor.nextSearchTerm", CommandExposure.Public)]
  public class HelpNextTermCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpNextTermCommand<TEditor> where TEditor : IEditor
  {
    public HelpNextTermCommand()
    {
      Title = Localization.LocalizeString("Choose Next Search Term", 779);
      Description = Localization.LocalizeString("Choose next search term in help panel", 780);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Getting Next Search", 781);
  }

  // <summary>
  // Command to clear search results
  // </summary>
  [CommandIdentity("editor.helpClearSearch", CommandExposure.Public)]
  public class HelpClearCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpClearCommand<TEditor> where TEditor : IEditor
  {
    public HelpClearCommand()
    {
      Title = Localization.LocalizeString("Clear Search (Help Panel)", 721);
      Description = Localization.LocalizeString("Clear search results in help panel", 722);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Search", 775);
  }

  // <summary>
  // Command to open help item in browser
  // </summary>
  [CommandIdentity("editor.helpOpenOneInBrowser", CommandExposure.Public)]
  public class HelpOpenOneInBrowserCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.HelpOpenOneInBrowserCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// Built for one help item: the editor and the item go straight to the base constructor.
    /// </summary>
    public HelpOpenOneInBrowserCommand(TEditor editor, IHelpItem item)
    : base(editor, item)
    {
      Title = Localization.LocalizeString("Open Help in Browser", 1518);
      Description = Localization.LocalizeString("Open help page of this item in web browser", 1519);
    }

    /// <summary>
    /// Copies the address into a UriBuilder, blanks its query and opens the rebuilt absolute
    /// address. Scheme, host, path and fragment carry over unchanged, so an address ending in
    /// ?lang=en#top opens as the same page ending in #top.
    /// </summary>
    protected override void OpenUrl(Uri uri)
    {
      UriBuilder uriBuilder = new UriBuilder(uri) { Query = string.Empty };
      UI.Extensions.OpenUrl(uriBuilder.Uri.AbsoluteUri);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Help in Browser", 1520);
  }
}
