// Stand-in for the host SDK: Rhino.Geometry.GeometryBase, the base of every geometry class. Geometry
// keeps its data in managed fields; transforms apply to that data.
using System;
using Rhino.Collections;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public abstract class GeometryBase : Runtime.CommonObject
  {
    protected GeometryBase() { }

    /// <summary>Kind of object the document would make of this geometry.</summary>
    public virtual ObjectType ObjectType => ObjectType.None;

    public virtual bool HasBrepForm => false;

    public bool IsDeformable => true;

    /// <summary>Applies the transformation to the geometry's data.</summary>
    /// <summary>No native geometry stands behind a pointer here: always null.</summary>
    public static GeometryBase CreateGeometryHelper(IntPtr pGeometry, object parent) => null;

    public abstract bool Transform(Transform xform);

    public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
    public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
    public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
    public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
      => Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));

    /// <summary>Bounding box of the geometry's data; <paramref name="accurate"/> is ignored.</summary>
    public abstract BoundingBox GetBoundingBox(bool accurate);

    public BoundingBox GetBoundingBox(Transform xform)
    {
      var dup = Duplicate();
      dup.Transform(xform);
      return dup.GetBoundingBox(true);
    }

    public BoundingBox GetBoundingBox(Plane plane)
    {
      var xform = Geometry.Transform.ChangeBasis(Plane.WorldXY, plane);
      return GetBoundingBox(xform);
    }

    public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
    {
      var box = GetBoundingBox(plane);
      worldBox = new Box(plane, box);
      return box;
    }

    public abstract GeometryBase Duplicate();

    /// <summary>Checksum of the geometry's kind and extents, folded into the remainder.</summary>
    public uint DataCRC(uint currentRemainder)
    {
      var box = GetBoundingBox(false);
      unchecked
      {
        uint crc = currentRemainder;
        foreach (var v in new[] { box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z })
          crc = crc * 16777619u ^ (uint)BitConverter.DoubleToInt64Bits(v).GetHashCode();
        return crc * 16777619u ^ (uint)GetType().Name.GetHashCode();
      }
    }

    public GeometryBase DuplicateShallow() => Duplicate();

    ArchivableDictionary _userDictionary;
    public ArchivableDictionary UserDictionary => _userDictionary ??= new ArchivableDictionary();

    readonly System.Collections.Generic.Dictionary<string, string> _userStrings = new System.Collections.Generic.Dictionary<string, string>();
    public bool SetUserString(string key, string value)
    {
      if (value == null) _userStrings.Remove(key); else _userStrings[key] = value;
      return true;
    }
    public string GetUserString(string key) => _userStrings.TryGetValue(key, out var v) ? v : null;
    public int UserStringCount => _userStrings.Count;

    /// <summary>Copies user strings to a duplicate.</summary>
    /// <summary>A JSON array of numbers (round-trip precision).</summary>
    internal static string JsonNumbers(System.Collections.Generic.IEnumerable<double> values)
      => "[" + string.Join(",", System.Linq.Enumerable.Select(values, v => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture))) + "]";

    protected void CopyUserStrings(GeometryBase target)
    {
      foreach (var kv in _userStrings) target._userStrings[kv.Key] = kv.Value;
    }
  }
}
