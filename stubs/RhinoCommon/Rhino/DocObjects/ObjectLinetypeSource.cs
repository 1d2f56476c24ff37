// Stand-in for the host SDK: Rhino.DocObjects.ObjectLinetypeSource, where an object's linetype comes from.
namespace Rhino.DocObjects
{
  public enum ObjectLinetypeSource
  {
    LinetypeFromLayer = 0,
    LinetypeFromObject = 1,
    LinetypeFromParent = 3
  }
}
