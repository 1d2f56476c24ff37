// Stand-in for the older node editor's SDK: a data item holding a transformation made of fragments
// that apply one after the other; Value is their combined matrix.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types.Transforms;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  /// <summary>
  /// Value multiplies the fragments into one matrix once and caches it until the setter, Read,
  /// CastFrom or ClearCaches resets the flag, so fragments added through CompoundTransforms show in
  /// Value only after ClearCaches.
  /// </summary>
  public class GH_Transform : GH_Goo<Transform>
  {
    private readonly List<ITransform> m_fragments = new List<ITransform>();
    private bool m_cached;

    public GH_Transform() { }

    public GH_Transform(ITransform fragment)
    {
      m_fragments.Add(fragment);
    }

    public GH_Transform(Transform xform) : this(new Generic(xform)) { }

    public List<ITransform> CompoundTransforms => m_fragments;

    public override Transform Value
    {
      get
      {
        if (!m_cached)
        {
          // Later fragments act on the result of earlier ones, so they multiply from the left.
          m_value = m_fragments.Aggregate(Transform.Identity, (total, fragment) => fragment.ToMatrix() * total);
          m_cached = true;
        }
        return m_value;
      }
      set
      {
        m_fragments.Clear();
        m_fragments.Add(new Generic(value));
        ClearCaches();
      }
    }

    public void ClearCaches() => m_cached = false;

    public GH_Transform GetInverse() => Value.TryGetInverse(out Transform inverse) ? new GH_Transform(inverse) : null;

    public override bool IsValid => Value.IsValid;
    public override string TypeName => "Transform";
    public override string TypeDescription => "a transformation";
    public override string ToString() => m_fragments.Count == 1 ? m_fragments[0].ToString() : "Compound (" + m_fragments.Count + ")";

    public override IGH_Goo Duplicate()
    {
      var dup = new GH_Transform();
      dup.m_fragments.AddRange(m_fragments.Select(f => f.Duplicate()));
      return dup;
    }

    public override object ScriptVariable() => Value;

    public override bool CastTo<Q>(ref Q target)
    {
      if (typeof(Q).IsAssignableFrom(typeof(Transform)))
      {
        target = (Q)(object)Value;
        return true;
      }
      return false;
    }

    /// <summary>Writes the combined matrix; it reads back as one fragment.</summary>
    public override bool Write(GH_IWriter writer)
    {
      var xform = Value;
      SetDoubles(writer, "Matrix", Enumerable.Range(0, 16).Select(i => xform[i / 4, i % 4]).ToArray());
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      var c = GetDoubles(reader, "Matrix", 16);
      var xform = new Transform();
      for (int i = 0; i < 16; i++)
        xform[i / 4, i % 4] = c[i];
      Value = xform;
      return true;
    }

    public override bool CastFrom(object source)
    {
      switch (GH_Convert.Unwrap(source))
      {
        case Transform xform: Value = xform; return true;
        case ITransform fragment: m_fragments.Clear(); m_fragments.Add(fragment); ClearCaches(); return true;
        default: return false;
      }
    }
  }
}
