// Stand-in for the host scripting core (Rhino.Runtime.Code): TemplateEditContext<TWidget>, base of the editors of a project item's
// settings (a control the editor shows for the item); the edits are written back when ApplyEdits is called.
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editing;

public abstract class TemplateEditContext<TWidget> : IEditContext, IDisposable where TWidget : class
{
  protected TemplateEditContext(EditorIdentity id, IProject project, ICode code, EditorTheme theme)
  {
    Id = id;
    Project = project;
    Template = code;
    Theme = theme ?? EditorTheme.Empty;
  }

  public EditorIdentity Id { get; }
  public IProject Project { get; }
  public ICode Template { get; }
  public EditorTheme Theme { get; }
  Code IEditContext.Code => Template as Code;

  public abstract TWidget GetWidget();
  public TControl GetWidget<TControl>() where TControl : class => GetWidget() as TControl;

  /// <summary>Writes the edits back to the item.</summary>
  public abstract void ApplyEdits();

  protected virtual void Dispose(bool disposing) { }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
