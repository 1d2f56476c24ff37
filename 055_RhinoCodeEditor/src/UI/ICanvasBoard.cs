/*
 * Describes a picture that can report its owning window.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.UI;

namespace RhinoCodeEditor.UI;

public interface ICanvasBoard : IPicture
{
  Window GetParent();
}
