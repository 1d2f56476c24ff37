// Stand-in for the host SDK: Rhino.FileIO.File3dmObject, an object of a model file: geometry and attributes.
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
  public class File3dmObject
  {
    internal File3dmObject(GeometryBase geometry, ObjectAttributes attributes)
    {
      Geometry = geometry;
      Attributes = attributes;
    }

    public Guid Id => Attributes.ObjectId;
    public GeometryBase Geometry { get; }
    public ObjectAttributes Attributes { get; }
    public string Name => Attributes.Name;
    public bool HasName => !string.IsNullOrEmpty(Attributes.Name);
    public bool IsDeleted { get; internal set; }
  }
}
