/*
 * Search panel commands for replace-all, clearing results, stepping through earlier search terms
 * and toggling match options, each layered on a matching base class. Replace-all is the only one
 * with logic of its own: it keeps its localized label in a field and uses it both as the title and
 * as the name of the text action it builds from the matches the base supplies. The others set a
 * localized title and description and the message the base reports on failure.
 */
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using System;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to replace all matches
  // </summary>
  [CommandIdentity("editor.replaceAll")]
  public class SearchReplaceAllCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchReplaceAllCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// Localized once in the constructor and shared by Title and by every action this command
    /// creates, so both show the same words.
    /// </summary>
    protected string m_action;

    /// <summary>
    /// Title is assigned from m_action after it is localized, so the two always start out equal.
    /// </summary>
    public SearchReplaceAllCommand()
    {
      m_action = Localization.LocalizeString("Replace All", 770);
      Title = m_action;
      Description = Localization.LocalizeString("Replace all matches with given text", 771);
    }

    /// <summary>
    /// Receives an id, the text captured before replacing and all the matches, and wraps them into
    /// a single Action together with the label and this command.
    /// </summary>
    protected override bool TryCreateAction(
      Guid id,
      string before,
      SearchMatch[] matches,
      out ITextAction action)
    {
      action = new Action(m_action, this, id, before, matches);
      // Always succeeds: no input is checked here, so an empty matches array still produces an
      // action.
      return true;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Replacing All", 772);
  }

  // <summary>
  // Command to clear search results
  // </summary>
  [CommandIdentity("editor.clearSearch")]
  public class SearchClearCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchClearCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// The clear, term-history and toggle commands below carry no logic of their own; they only
    /// relabel their bases.
    /// </summary>
    public SearchClearCommand()
    {
      Title = Localization.LocalizeString("Clear Search", 773);
      Description = Localization.LocalizeString("Clear search results", 774);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Search", 775);
  }

  // <summary>
  // Command to choose previous search term
  // </summary>
  [CommandIdentity("editor.prevSearchTerm", CommandExposure.Public)]
  public class SearchPrevTermCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchPrevTermCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// The description names the search panel, which sets it apart in the UI text from the help
    /// panel command with the same title.
    /// </summary>
    public SearchPrevTermCommand()
    {
      Title = Localization.LocalizeString("Choose Previous Search Term", 776);
      Description = Localization.LocalizeString("Choose previous search term in search panel", 777);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Getting Previous Search", 778);
  }

  // <summary>
  // Command to choose next search term
  // </summary>
  [CommandIdentity("editor.nextSearchTerm", CommandExposure.Public)]
  public class SearchNextTermCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchNextTermCommand<TEditor> where TEditor : IEditor
  {
    public SearchNextTermCommand()
    {
      Title = Localization.LocalizeString("Choose Next Search Term", 779);
      Description = Localization.LocalizeString("Choose next search term in search panel", 780);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Getting Next Search", 781);
  }

  // <summary>
  // Command to toggle match case
  // </summary>
  [CommandIdentity("editor.toggleSearchMatchCase")]
  public class SearchToggleMatchCaseCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchToggleMatchCaseCommand<TEditor> where TEditor : IEditor
  {
    public SearchToggleMatchCaseCommand()
    {
      Title = Localization.LocalizeString("Toggle Match Case (Search Panel)", 782);
      Description = Localization.LocalizeString("Toggle matching case in search panel", 783);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Match Case", 784);
  }

  // <summary>
  // Command to toggle whole word
  // </summary>
  [CommandIdentity("editor.toggleSearchWholeWord")]
  public class SearchToggleWholeWordCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchToggleWholeWordCommand<TEditor> where TEditor : IEditor
  {
    public SearchToggleWholeWordCommand()
    {
      Title = Localization.LocalizeString("Toggle Match Whole Word (Search Panel)", 785);
      Description = Localization.LocalizeString("Toggle matching whole word in search panel", 786);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Whole Word", 787);
  }

  // <summary>
  // Command to toggle regular expressions
  // </summary>
  [CommandIdentity("editor.toggleSearchRegex")]
  public class SearchToggleRegexCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchToggleRegexCommand<TEditor> where TEditor : IEditor
  {
    public SearchToggleRegexCommand()
    {
      Title = Localization.LocalizeString("Toggle Regular Expressions (Search Panel)", 788);
      Description = Localization.LocalizeString("Toggle using regular expressions in search panel", 789);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Regular Expressions", 790);
  }
}
