/*
 * Closes one code item, chosen by its Guid, and offers to save it first when it can be saved. The
 * parameterless Execute wraps the id captured at construction into CommandArgs and forwards it to
 * the args overload, which does the real work. An id that is not found, or an item that is Locked,
 * is left open. CanExecute starts out as whether the captured id is non-empty. After Bind it is
 * recomputed from whether the editor holds any codes each time HasCodes changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeCloseOneCommand<TEditor, TParent> : CodeEndCommand<TEditor, TParent>, IOneCommand<TParent, Guid>
    where TEditor : IEditor
  {
    /// <summary>
    /// Guid.Empty means no target: CanExecuteWith returns false for it, and the parameterless
    /// Execute returns at once while it holds that value.
    /// </summary>
    protected Guid m_codeId = Guid.Empty;

    // A protected default ctor, for general use by generated Factory.Create<TCommand> methods.
    protected CodeCloseOneCommand() { }

    /// <summary>
    /// Constructs an instance of the <see cref="CodeCloseOneCommand{TEditor, TParent}"/> class.
    /// </summary>
    protected CodeCloseOneCommand(TEditor editor, Guid codeId)
    {
      m_editor = editor;
      m_codeId = codeId;
      CanExecute = CanExecuteWith(codeId);
    }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
    }

    public virtual bool CanExecuteWith(Guid codeId)
    {
      return (codeId != Guid.Empty);
    }

    public async Task Execute(CommandArgs<TParent, Guid> args, CancellationToken token)
    {
      try
      {
        // Get the desired Code...
        if (m_editor.Codes.TryFind(args.Argument, out ICodeItem? item) &&
          (!item.Locked))
        {
          // Only files and non-saved files may prompt to save...
          if (CanBeSaved(item))
          {
            // The prompt includes a cancel option. SaveCanceled or SaveFailed returns before
            // Remove, so the item stays open. Any other result falls through and the item is
            // closed.
            var result = await PromptSaveBeforeCloseAsync(args.Parent, item, showCancel: true);
            switch (result)
            {
              case SaveResult.SaveCanceled:
              case SaveResult.SaveFailed:
                return;
              default: break;
            }
          }
          // Remove the receiving Code...
          m_editor.Codes.Remove(item.Code.Id);
        }
      }
      catch (Exception ex)
      {
        // Failures are logged with the requested id and shown as an editor message, so the
        // returned task completes instead of faulting.
        RhinoCode.Logger.Error($"Error closing code ({args.Argument}) | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    /// <inheritdoc />
    public override Task Execute(TParent parent, CancellationToken token)
    {
      if (m_codeId == Guid.Empty)
        return Task.CompletedTask;
      
      var args = new CommandArgs<TParent, Guid>(parent, m_codeId);
      return Execute(args, token);
    }

    /// <summary>
    /// Only HasCodes is read here, so after Bind the enabled state no longer depends on the id
    /// given at construction.
    /// </summary>
    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.HasCodes;
    }
  }
}
