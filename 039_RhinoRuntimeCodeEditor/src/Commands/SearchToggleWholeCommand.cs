/*
 * Toggle that sets the search aspect's whole-word option. OnModelChanged refreshes its state
 * whenever HasCodes on the codes aspect or IsWholeWord on the search aspect changes: Mode mirrors
 * IsWholeWord, and the toggle is enabled only while codes exist.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SearchToggleWholeCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// Passes false to the base constructor, so the toggle starts in the off mode.
    /// </summary>
    protected  SearchToggleWholeCommand() : base(false)
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Search, nameof(ISearchAspect.IsWholeWord));
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
      try
      {
        m_editor.Search.IsWholeWord = mode;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error toggling whole-word | {e}");
        m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      // The switch is synchronous, so an already completed task is returned, also after an error.
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      Mode = m_editor.Search.IsWholeWord;
      CanExecute = m_editor.Codes.HasCodes;
    }
  }
}
