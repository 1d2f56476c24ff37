// Stand-in for the older node editor's SDK: a data item holding a vector.
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  /// <summary>
  /// Holds a Vector3d that is saved as three doubles, and CastFrom accepts only vectors and points
  /// once they are unwrapped.
  /// </summary>
  public class GH_Vector : GH_Goo<Vector3d>
  {
    public GH_Vector() { }
    public GH_Vector(Vector3d internal_data) : base(internal_data) { }

    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Vector";
    public override string TypeDescription => "a vector";
    public override IGH_Goo Duplicate() => new GH_Vector(m_value);
    public override string ToString() => m_value.ToString();

    public override bool Write(GH_IWriter writer)
    {
      SetDoubles(writer, "Coordinates", m_value.X, m_value.Y, m_value.Z);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      var c = GetDoubles(reader, "Coordinates", 3);
      m_value = new Vector3d(c[0], c[1], c[2]);
      return true;
    }

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Vector3d v: m_value = v; return true;
        case Point3d p: m_value = new Vector3d(p); return true;
        default: return false;
      }
    }
  }
}
