/*
 * Clears the search term of a library's filters, which the subclass reaches through
 * GetLibraryAspect and GetFilters. The command is enabled only while a term is set, and this is
 * re-checked whenever SearchTerm changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryClearSearchCommand<TEditor, TAspect> : LibraryCommand<TEditor, TAspect>
    where TEditor : IEditor
    where TAspect : ILibraryAspect
  {
    protected abstract ILibraryFiltersAspect GetFilters (TAspect aspect);

    protected LibraryClearSearchCommand () { }

    public override void Bind (TEditor editor) {
      base.Bind(editor);
      // The binding is made once, against the filters object returned at Bind time.
      Bind(OnModelChanged, GetFilters(GetLibraryAspect(editor)), nameof(ILibraryFiltersAspect.SearchTerm));
    }

    public override Task Execute (CancellationToken token) {
      try {
        // The filters are looked up again on each call, so the aspect the editor holds now is the
        // one cleared.
        ILibraryFiltersAspect aspect = GetFilters(GetLibraryAspect(m_editor));
        aspect.SearchTerm = string.Empty;
      }
      catch (Exception exc) {
        RhinoCode.Logger.Error($"Error clearing site library search | {exc}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged () {
      ILibraryFiltersAspect aspect = GetFilters(GetLibraryAspect(m_editor));
      CanExecute = aspect.HasSearchTerm;
    }
  }
}
