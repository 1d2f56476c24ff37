/*
 * A minimal examples panel that uses the generic browser unchanged, typed to IEditorExamples.
 */
namespace RhinoCodeEditor.Components
{
  using RhinoCodeEditor.Aspects;
  using System.Linq.Expressions;

  public class MiniExamples : EditorExamples<IEditorExamples>
  {
    #region Constructors

    public MiniExamples() : base()
    {
      
    }

    #endregion
  }
}
