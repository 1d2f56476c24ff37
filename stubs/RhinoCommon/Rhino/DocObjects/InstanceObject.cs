// Stand-in for the host SDK: Rhino.DocObjects.InstanceObject, a placed block (instance reference).
using System.Collections.Generic;
using System.Linq;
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

    /// <summary>The definition's objects with their attributes and the transforms that place them (nested blocks opened when asked).</summary>
    public void Explode(bool explodeNestedInstances, out RhinoObject[] pieces, out ObjectAttributes[] pieceAttributes, out Transform[] pieceTransforms)
    {
      var objects = new List<RhinoObject>();
      var transforms = new List<Transform>();
      foreach (var obj in InstanceDefinition?.GetObjects() ?? new RhinoObject[0])
      {
        if (explodeNestedInstances && obj is InstanceObject nested)
        {
          nested.Explode(true, out var nested_pieces, out _, out var nested_transforms);
          objects.AddRange(nested_pieces);
          foreach (var xform in nested_transforms)
            transforms.Add(InstanceXform * xform);
        }
        else
        {
          objects.Add(obj);
          transforms.Add(InstanceXform);
        }
      }
      pieces = objects.ToArray();
      pieceAttributes = pieces.Select(o => o.Attributes).ToArray();
      pieceTransforms = transforms.ToArray();
    }
  }
}
