/*
 * Empties the tests filter search term. Enablement follows HasSearchTerm on the filters aspect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  /// <summary>
  /// Command that clears the test filter search text.
  /// </summary>
  public abstract class TestsClearSearchCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    protected TestsClearSearchCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Tests.FiltersAspect, nameof(ILibraryFiltersAspect.HasSearchTerm));
    }

    public override Task Execute(CancellationToken token)
    {
      try {
        // Any failure while setting the term is logged and pushed as an error message under this
        // command's message id.
        m_editor.Tests.FiltersAspect.SearchTerm = string.Empty;
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error clearing tests search | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // With no search term present the command is disabled, so Execute normally runs only when
      // there is a term to clear.
      CanExecute = m_editor.Tests.FiltersAspect.HasSearchTerm;
    }
  }
}
