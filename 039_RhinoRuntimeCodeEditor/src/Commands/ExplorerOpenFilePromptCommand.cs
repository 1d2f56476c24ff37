/*
 * Shows a command selection prompt built by the subclass's CreatePromptAspect and runs the chosen
 * command through ExecuteCommand with the parent and token. It is enabled according to the
 * explorer's CanOrHasLibrary, re-read on each change of that property.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExplorerOpenFilePromptCommand<TEditor, TParent> :
    EditorCommand<TEditor, TParent>
    where TEditor:IMainEditor
  {

    protected ExplorerOpenFilePromptCommand()
    {
      // Enabled until OnModelChanged sets it from the explorer.
      CanExecute = true;
    }

    #region Methods

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Explorer, nameof(
        IExplorerAspect.CanOrHasLibrary));
    }

    public override async Task Execute(
      TParent parent, CancellationToken token)
    {
      try
      {
        // The prompt aspect is disposed when Execute leaves, which happens after the chosen
        // command has finished.
        using var cmdsAspect = CreatePromptAspect();
        var cmd = await m_editor.Prompts.SelectCommandAsync(cmdsAspect);
        // When no command comes back (null), nothing further runs.
        if(cmd != null) await ExecuteCommand(cmd, parent, token);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening file prompt | {ex}");
        m_editor.Messages.Push(new Message(m_msgId,
          GetErrorMessage(), MessageKind.Error));
      }
    }

    protected abstract ISitePromptAspect CreatePromptAspect();
    protected abstract Task ExecuteCommand(
      ICommand command, TParent parent, CancellationToken token);

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Explorer.CanOrHasLibrary;
    }
    #endregion
  }
}
