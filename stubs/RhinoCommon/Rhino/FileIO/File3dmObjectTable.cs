// Stand-in for the host SDK: Rhino.FileIO.File3dmObjectTable, the objects of a model file, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
  public class File3dmObjectTable : IEnumerable<File3dmObject>
  {
    readonly List<File3dmObject> m_objects = new List<File3dmObject>();

    internal File3dmObjectTable() { }

    public int Count => m_objects.Count(o => !o.IsDeleted);

    public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
    {
      if (geometry == null)
        return Guid.Empty;
      var a = attributes?.Duplicate() ?? new ObjectAttributes();
      if (a.ObjectId == Guid.Empty || FindId(a.ObjectId) != null)
        a.ObjectId = Guid.NewGuid();
      m_objects.Add(new File3dmObject(geometry.Duplicate(), a));
      return a.ObjectId;
    }

    public File3dmObject FindId(Guid id) => m_objects.FirstOrDefault(o => !o.IsDeleted && o.Id == id);

    public bool Delete(Guid objectId)
    {
      var obj = FindId(objectId);
      if (obj == null)
        return false;
      obj.IsDeleted = true;
      return true;
    }

    public IEnumerator<File3dmObject> GetEnumerator() => m_objects.Where(o => !o.IsDeleted).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
