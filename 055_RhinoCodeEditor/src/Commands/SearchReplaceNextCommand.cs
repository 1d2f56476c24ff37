/*
 * Replace-next command for the search panel: it reuses its localized label as both the title and
 * the name of the text action it creates for a single match, and supplies the failure message.
 */
using System;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to replace next match
  // </summary>
  [CommandIdentity("editor.replaceNext")]
  public class SearchReplaceNextCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.SearchReplaceNextCommand<TEditor> where TEditor : IEditor
  {
    protected string m_action;

    public SearchReplaceNextCommand()
    {
      m_action = Localization.LocalizeString("Replace Next", 767);
      Title = m_action;
      Description = Localization.LocalizeString("Replace next match with given text", 768);
    }

    /// <summary>
    /// Wraps one match with the id and the prior text into an Action and always reports success.
    /// </summary>
    protected override bool TryCreateAction(
      Guid id,
      string before,
      SearchMatch match,
      out ITextAction action)
    {
      action = new Action(m_action, this, id, before, match);
      return true;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Replacing Next", 769);
  }
}
