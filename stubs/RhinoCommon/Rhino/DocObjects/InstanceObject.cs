// Stand-in for the host SDK: Rhino.DocObjects.InstanceObject, a placed block (instance reference).
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class InstanceObject : RhinoObject
  {
    internal InstanceObject(InstanceDefinition definition, Transform xform)
    {
      InstanceDefinition = definition;
      InstanceXform = xform;
    }

    public override ObjectType ObjectType => ObjectType.InstanceReference;
    public InstanceDefinition InstanceDefinition { get; }
    public Transform InstanceXform { get; internal set; }
  }
}
