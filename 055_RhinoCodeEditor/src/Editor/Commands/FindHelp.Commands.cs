/*
 * Defines the Help panel search commands: clear the search, and toggle match case, regular
 * expressions and whole word. Each command reads the active help search criteria and asks it for a
 * changed copy through a Try method. It stores that copy with SetHelpSearchCriteria only when the
 * request succeeds, and otherwise reports an error and leaves the criteria unchanged. For the
 * toggles, Highlighted mirrors the matching flag of the stored criteria.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId(Name, Keys.None, true, true), UsedImplicitly]
internal sealed class HelpClearSearchCommand : WithInitCommand
{
  const string Name = "editor.clearHelpSearch";

  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange | StateScope.HelpSearchCriteriaChanged;

  public HelpClearSearchCommand()
  {
    Title = Localization.LocalizeString("Clear Search", 344);
    Description = Localization.LocalizeString("Clear search in Help panel", 345);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // If no cleared copy can be made, nothing changes and no error is shown.
    if (rce.ActiveState.ActiveHelpSearchCriteria.TryWithNoSearch(out var noSearch))
    {
      rce.ActiveState.SetHelpSearchCriteria(noSearch);
    }
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // Enabled only while the search term differs from the empty criteria's term; the ! only
    // silences the nullable warning.
    Enabled &= rce.ActiveState.ActiveHelpSearchCriteria!.SearchTerm != HelpTrayCriteria.None.SearchTerm;
  }
}

[CommandId(Name, Keys.None, true, true), UsedImplicitly]
internal sealed class HelpToggleMatchCaseCommand : WithInitCommand
{
  const string Name = "editor.toggleHelpMatchCase";

  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange | StateScope.HelpSearchCriteriaChanged;

  public HelpToggleMatchCaseCommand()
  {
    Title = Localization.LocalizeString("Toggle Match Case (Help Panel)", 104);
    Description = Localization.LocalizeString("Toggle matching case in help panel", 105);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var criteria = rce.ActiveState.ActiveHelpSearchCriteria;
    // The request asks for the opposite of the current flag. Highlighted is read back from the
    // stored criteria rather than from the requested value.
    if (criteria.TryWithCaseSensitive(!criteria.IsCaseSensitive, out var yesOrNo))
    {
      rce.ActiveState.SetHelpSearchCriteria(yesOrNo);
      Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsCaseSensitive;
    }
    else
    {
      // The criteria and highlight stay as they were.
      rce.NotifyError(Localization.LocalizeString("Match Case is invalid for search term", 615));
    }
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsCaseSensitive;
  }
}

[CommandId(Name, Keys.None, true, true), UsedImplicitly]
internal sealed class HelpToggleRegexCommand : WithInitCommand
{
  const string Name = "editor.toggleHelpRegex";

  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange | StateScope.HelpSearchCriteriaChanged;

  public HelpToggleRegexCommand()
  {
    Title = Localization.LocalizeString("Toggle Regular Expressions (Help Panel)", 379);
    Description = Localization.LocalizeString("Toggle using regular expressions in help panel", 380);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var criteria = rce.ActiveState.ActiveHelpSearchCriteria;
    if (criteria.TryWithRegex(!criteria.IsRegex, out var yesOrNo))
    {
      rce.ActiveState.SetHelpSearchCriteria(yesOrNo);
      Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsRegex;
    }
    else
    {
      // Unlike the other toggles, a rejected regex change also shows an error state in the Help
      // panel.
      rce.Browser.Help.ShowError();
      rce.NotifyError(Localization.LocalizeString("Regular Expression is invalid for search term", 616));
    }
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsRegex;
  }
}

[CommandId(Name, Keys.None, true, true), UsedImplicitly]
internal sealed class HelpToggleWholeWordCommand : WithInitCommand
{
  const string Name = "editor.toggleHelpWholeWord";

  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange | StateScope.HelpSearchCriteriaChanged;

  public HelpToggleWholeWordCommand()
  {
    Title = Localization.LocalizeString("Toggle Match Whole Word (Help Panel)", 230);
    Description = Localization.LocalizeString("Toggle matching whole word in help panel", 231);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var criteria = rce.ActiveState.ActiveHelpSearchCriteria;
    if (criteria.TryWithWholeWord(!criteria.IsWholeWord, out var yesOrNo))
    {
      rce.ActiveState.SetHelpSearchCriteria(yesOrNo);
      Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsWholeWord;
    }
    else
    {
      rce.NotifyError(Localization.LocalizeString("Whole Word is invalid for search term", 617));
    }
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // The debugging state is combined with |=, so this toggle stays enabled while code is being
    // debugged even if the base check disabled it.
    Enabled |= rce.ActiveState.CurrentState == EditorState.DebuggingCode;
    Highlighted = rce.ActiveState.ActiveHelpSearchCriteria.IsWholeWord;
  }
}
