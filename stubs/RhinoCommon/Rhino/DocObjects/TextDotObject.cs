// Stand-in for the host SDK: Rhino.DocObjects.TextDotObject, a document object holding a text dot.
namespace Rhino.DocObjects
{
  public class TextDotObject : RhinoObject
  {
    internal TextDotObject() { }
  }
}
