/*
 * Adds a search box placeholder and an Eto tree of items to the environs aspect.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorEnvirons
    : IEnvironsAspect
  {
    string SearchPlaceholder { get; }

    TreeGridItemCollection Tree { get; }

  }
}
