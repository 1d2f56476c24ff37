// Stand-in for the older node editor's SDK: shared behaviour of the data items that hold a host
// geometry object (curves, meshes, breps, surfaces, SubDs, extrusions).
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public abstract class GH_GeometryBaseGoo<T> : GH_GeometricGoo<T> where T : GeometryBase
  {
    protected GH_GeometryBaseGoo() { }
    protected GH_GeometryBaseGoo(T internal_data) : base(internal_data) { }

    public override bool IsValid => m_value is object && m_value.IsValid;
    public override string ToString() => m_value is null ? "Null " + TypeName : TypeName;
    public override BoundingBox Boundingbox => m_value is null ? BoundingBox.Empty : m_value.GetBoundingBox(true);

    /// <summary>
    /// Moves the held geometry in place and hands back this item.
    /// </summary>
    public override IGH_GeometricGoo Transform(Transform xform)
    {
      m_value?.Transform(xform);
      return this;
    }

    /// <summary>Takes a value of the held geometry type.</summary>
    public override bool CastFrom(object source)
    {
      if (!(GH_Convert.Unwrap(source) is T value))
        return false;
      m_value = value;
      return true;
    }

    protected T DuplicateValue() => (T)m_value?.Duplicate();
  }
}
