/*
 * Command that closes the editor's examples library, enabled only while the examples aspect
 * reports a library; a failure to close is logged and shown as an error message instead of
 * propagating to the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExamplesClearDirectoryCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected ExamplesClearDirectoryCommand()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind((bool v) => CanExecute = v, editor.Examples, nameof(ILibraryAspect.HasLibrary));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        // Close is awaited so that its exceptions reach the catch below.
        await m_editor.Examples.Close();
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error closing examples | {e}");
        m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
