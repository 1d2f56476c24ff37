// Stand-in for the host SDK: Rhino.DocObjects.ObjectSectionAttributesSource, where an object's section style comes from.
namespace Rhino.DocObjects
{
  public enum ObjectSectionAttributesSource
  {
    FromLayer = 0,
    FromObject = 1,
    FromSectioner = 3
  }
}
