/*
 * Base for commands that open the selected items of a library aspect chosen by the subclass,
 * keeping add options for that work. Availability tracks the aspect's HasSelected and is
 * re-evaluated each time that property changes.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryOpenSelectedCommand<TEditor, TAspect> : EditorCommand<TEditor>
    where TEditor : IEditor
    where TAspect : ILibraryAspect
  {
    protected readonly AddOptions m_options;

    protected abstract TAspect GetSiteLibraryAspect(TEditor editor);
    
    protected LibraryOpenSelectedCommand(AddOptions addOptions)
    {
      m_options = addOptions;
    }
    
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, GetSiteLibraryAspect(editor), nameof(ILibraryAspect.HasSelected));
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = GetSiteLibraryAspect(m_editor).HasSelected;
    }
  }
}
