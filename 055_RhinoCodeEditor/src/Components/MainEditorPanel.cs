/*
 * Editor panel that keeps the editor view model it was constructed with.
 */
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components
{
  public class MainEditorPanel : BasePanel
  {
    protected readonly EditorVM m_model;

    public MainEditorPanel(EditorVM model)
    {
      m_model = model;
    }
  }
}
