// Stand-in for the older node editor's SDK: a data item wrapping any object no other item type holds.
namespace Grasshopper.Kernel.Types
{
  public class GH_ObjectWrapper : GH_Goo<object>
  {
    public GH_ObjectWrapper() { }
    public GH_ObjectWrapper(object internal_data) : base(internal_data) { }

    public override bool IsValid => m_value is object;
    public override string TypeName => m_value is null ? "Null" : m_value.GetType().Name;
    public override string TypeDescription => "a wrapped object";
    public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
    public override string ToString() => m_value?.ToString() ?? "Null";

    public override bool CastFrom(object source)
    {
      m_value = GH_Convert.Unwrap(source);
      return true;
    }

    public override bool CastTo<Q>(ref Q target)
    {
      if (m_value is Q value)
      {
        target = value;
        return true;
      }
      return false;
    }
  }
}
